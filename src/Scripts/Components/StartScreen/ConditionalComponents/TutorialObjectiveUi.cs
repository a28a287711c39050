/*
 * Displays one tutorial objective row, with a cleared icon, the objective text and an optional
 * progress amount, all refreshed from the objective on each UpdateUi call.
 */
using I2.Loc;
using UnityEngine;

public class TutorialObjectiveUi : MonoBehaviour
{
    public GameObject ClearedIcon;
    public TMPro.TextMeshProUGUI ObjectiveText;
    public TMPro.TextMeshProUGUI AmountText;

    public ITutorialObjective Objective { get; private set; }

    public void Init(World world, ITutorialObjective objective)
    {
        Objective = objective;
        ClearedIcon.SetActive(false);
        // Set as plain text here; UpdateUi passes it through localization on every refresh.
        ObjectiveText.text = Objective.GetObjectiveText(world);
    }

    public void UpdateUi(World world)
    {
        bool objectiveFulfilled = Objective.WasFulfilled(world);
        ClearedIcon.SetActive(objectiveFulfilled);
        // Hidden first, so it stays hidden on both the fulfilled path and the blank-amount path.
        AmountText.gameObject.SetActive(false);

        HelperMethods.SetLocalizedString(ObjectiveText, Objective.GetObjectiveText(world));

        if (objectiveFulfilled)
        {
            AmountText.text = "";
            return;
        }

        string amountText = Objective.GetAmountText(world);
        // An amount that is only whitespace counts as none.
        if (!string.IsNullOrWhiteSpace(amountText))
        {
            AmountText.gameObject.SetActive(true);
            HelperMethods.SetLocalizedString(AmountText, amountText);
        }
        else
            AmountText.gameObject.SetActive(false);
    }
}
