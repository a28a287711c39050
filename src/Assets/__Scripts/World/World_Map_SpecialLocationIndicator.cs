/*
 * Empty marker that WorldMapModel finds among a model's children and toggles.
 */
using UnityEngine;

public class SpecialLocationIndicator : MonoBehaviour
{
}
