/*
 * Holds the left and right text columns of one block of credit names.
 */
using UnityEngine;

public class BackersContainer : MonoBehaviour
{
    public TMPro.TextMeshProUGUI BackersRectLeft;
    public TMPro.TextMeshProUGUI BackersRectRight;
}
