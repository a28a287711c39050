/*
 * Button that carries a signed climate change step and shows it with an explicit sign.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClimateControlButton : MonoBehaviour
{
    public Text ValueChangeText;
    public ExposedButton Button;
    public sbyte ValueChange { get; private set; }

    public void Init(sbyte change)
    {
        ValueChange = change;
        // Only positive values get "+"; negatives already print "-", and zero shows "0".
        ValueChangeText.text = (ValueChange > 0 ? "+" : "") + ValueChange.ToString();
    }
}
