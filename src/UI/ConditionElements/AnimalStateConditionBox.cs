/*
 * Shows one animal stat condition as an icon and a percentage, coloured by whether the condition
 * currently holds; UpdateCondition refreshes only that colour.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AnimalStateConditionBox : MonoBehaviour
{
    public Image StateImage;
    public TMPro.TextMeshProUGUI StateFullfillmentText;
    public Color ValidColor;
    public Color InvalidColor;

    private AnimalStatCondition _statCondition;

    internal void InitFromAnimalStateCondition(World world, AnimalStatCondition stateCondition)
    {
        _statCondition = stateCondition;
        // Value is shown as a fraction of 100, e.g. 0.75 becomes "75%".
        StateFullfillmentText.text = (_statCondition.Value * 100f).ToString("0") + "%";
        StateFullfillmentText.color = _statCondition.IsValid(world) ? ValidColor : InvalidColor;
        var rainbow = Game.Settings.IconSettings.AnimalStateRangeIcons
            .FirstOrDefault(i=>i.State == _statCondition.AnimalStat);
        if (rainbow != null)
        {
            // The icon is chosen from the animal's current value for this stat; if no range icon
            // matches the stat, the sprite stays unchanged.
            StateImage.sprite = rainbow.GetIcon(world.Animal.Stats[(int)_statCondition.AnimalStat.ID], false);
        }
    }

    public void UpdateCondition(World world)
    {
        StateFullfillmentText.color = _statCondition.IsValid(world) ? ValidColor : InvalidColor;
    }
}
