/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace Assets.Scripts.Systems.WorldMap
{
    public class UsedUpIndicator : MonoBehaviour
    {
    }
}
