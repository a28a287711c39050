using UnityEngine;
using UnityEngine.UI;

public class CustomButtonShape : MonoBehaviour
{
    void Start()
    {
        // Sets the Alpha of how opaque a pixel must be to register a click
        GetComponent<Image>().alphaHitTestMinimumThreshold = 0.1f;
    }

    void Update()
    {
    }
}
