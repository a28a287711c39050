/*
 * Shows a building's icon and name and, when pressed, selects it and moves the camera to it; its
 * tooltip inserts the displayed name into a localized term.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingDisplayButton : MonoBehaviour
{
    public Image BuildingImage;
    public TMPro.TextMeshProUGUI BuildingText;
    public ExposedButton SelectBuildingButton;

    public void Init(World world)
    {
        var tt = SelectBuildingButton.GetTooltip();
        if (tt != null)
        {
            // The text is built when the tooltip is requested, so it uses whatever name UpdateUi
            // last wrote into BuildingText.
            tt.TooltipRequested = (t) =>
            {
                var tmp = I2.Loc.LocalizationManager.GetTranslation(tt.TooltipTerm.Term);
                tmp = tmp.SetLocalizationParams(("Workplace", BuildingText.text));
                tmp = I2.Loc.LocalizationManager.FixRTL_IfNeeded(tmp);
                t.SetTooltip(tmp);
            };
        }
    }

    public void UpdateUi(World world, FieldOccupantID id)
    {
        if (WorldUtil.GetFieldOccupant(world, id, out var occupant))
        {
            BuildingImage.sprite = occupant.Settings.Icon;
            BuildingText.text = occupant.Settings.Name.ToString();
            
            // The press is polled on each UpdateUi call, and selection happens only for a real
            // occupant id.
            if (SelectBuildingButton.Pressed() && id != EntityID.None)
            {
                world.Input.SelectedEntity = id;
                CameraMovementSystem.MoveCameraTowardsOccupantPosition(world,occupant.Position.ToVector2, EntityID.None);
            }
        }
        else
        {
            // If the occupant can't be found, a question mark and "-" are shown instead.
            BuildingImage.sprite = Game.Settings.IconSettings.ResearchQuestionMark.Sprite;
            BuildingText.text = "-";
        }
    }
}
