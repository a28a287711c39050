/*
 * Mirrors the sibling Slider's value into a Text, formatted with Format, once at Awake and again
 * on every value change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderText : MonoBehaviour
{
    public string Format;
    public Text Text;

    private void Awake()
    {
        var s = GetComponent<Slider>();
        s.onValueChanged.AddListener(UpdateText);
        UpdateText(s.value);
    }

    public void UpdateText(float value)
    {
        // Uses standard float formatting, e.g. Format "0.00" turns 0.5 into "0.50".
        Text.text = value.ToString(Format);
    }
}
