/*
 * Holds a reference to a TextMeshPro title text; it has no behaviour.
 */
using TMPro;
using UnityEngine;

public class BackersTitle : MonoBehaviour
{
    public TextMeshProUGUI Title;
}
