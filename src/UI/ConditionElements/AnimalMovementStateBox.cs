/*
 * Shows one allowed animal movement state as an icon and label, and hides itself whenever
 * ConditionHelper.AreValid reports the whole allowed set as valid, so it is visible only while
 * that condition fails.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AnimalMovementStateBox : MonoBehaviour
{
    public Image ConditionImage;
    public TMPro.TextMeshProUGUI ConditionText;


    private List<AnimalMovementState> _allAllowedStates;

    internal void InitFromMovementCondition(World world, AnimalMovementState[] allAllowed, AnimalMovementState currentState)
    {
        // The whole allowed set is copied to a list so UpdateCondition can check it again later,
        // not just the state this box shows.
        _allAllowedStates = allAllowed.ToList();
        // The icon table is indexed by the enum's byte value.
        ConditionImage.sprite = Game.Settings.IconSettings.MovementStateIcons[(byte)currentState].Sprite;
        ConditionImage.gameObject.SetActive(true);


        // The label uses the name of the first horn command that targets this state, and falls
        // back to the enum name if none does.
        var hornCommand = Game.Settings.HornCommands.FirstOrDefault(hc => hc.DesiredMovementState == currentState);
        ConditionText.SetLocalizedString(hornCommand != null ? hornCommand.Name.ToString() : currentState.ToString());

        UpdateCondition(world);
    }

    public void UpdateCondition(World world)
    {
        //sets active / inactive based on condition validity
        gameObject.SetActive(!ConditionHelper.AreValid(_allAllowedStates, world));
    }
}
