/*
 * Shows the occupant's localized name and description. This section is always visible.
 */
using TMPro;
using UnityEngine;
using Utilities;

public class TitleSectionOccupant : DetailDisplaySectionOccupant
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;


    public override void Init(World world, FieldOccupant occupant)
    {
        HelperMethods.SetLocalizedString(Name, occupant.Settings.Name.ToString());
        HelperMethods.SetLocalizedString(Description, occupant.Settings.Description.ToString());
        // The check runs on the label text after localization, so a description that localizes to
        // blank text is hidden.
        Description.gameObject.SetActive(!string.IsNullOrWhiteSpace(Description.text));
    }

	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		return true;
	}

	public override void UpdateUi(World world, FieldOccupant occupant)
	{
        // Refreshes both texts but does not change the description's visibility, which only Init
        // sets.
        HelperMethods.SetLocalizedString(Name, occupant.Settings.Name.ToString());
        HelperMethods.SetLocalizedString(Description, occupant.Settings.Description.ToString());
    }
}
