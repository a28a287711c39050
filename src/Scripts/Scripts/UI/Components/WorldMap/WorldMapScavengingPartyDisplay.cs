/*
 * Shows one button per scavenging building while the world-map camera is in overview mode,
 * together with the distance travelled. UpdateUi runs on each refresh. Outside overview mode it
 * only forgets its button list. In overview it rebuilds the buttons whenever the list is empty or
 * its count differs from the number of scavenging buildings, then lets each button update itself
 * and writes the localized distance text.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorldMapScavengingPartyDisplay : UIComponent
{
    public Image ListBackground;
    public TextMeshProUGUI TravelText;
    public Transform PartyButtonContainer;
    public ScavengingPartyButton PartyButtonPrefab;
    private List<ScavengingPartyButton> _partyButtons;

    public override void Init(World world)
    {
        _partyButtons = new List<ScavengingPartyButton>();
    }

    public override void UpdateUi(World world)
    {
        if (world.CameraMovement.CameraMode != CameraMode.Overview)
        {
            // Only the list is cleared here and the button objects stay in the scene; the next
            // overview update then sees zero buttons, rebuilds, and FillUpPartyButtons destroys
            // the leftovers.
            _partyButtons.Clear();
            return;
        }

        // When there are no scavenging buildings the list stays empty, so this condition holds and
        // the rebuild runs again on every overview update.
        if (_partyButtons.Count <= 0 || _partyButtons.Count != FieldOccupantSystem.GetNumberOfScavengingBuildings(world))
        {
            FillUpPartyButtons(world);
        }

        foreach (ScavengingPartyButton button in _partyButtons)
        {
            button.UpdateUI(world);
        }

        string distanceToString = WorldMapSystem.GetDistanceString(world.WorldMap.DistanceTravelled);
        HelperMethods.SetLocalizedString(TravelText, distanceToString);
    }

    public void FillUpPartyButtons(World world)
    {
        _partyButtons.Clear();

        // Only children that carry a ScavengingPartyButton are destroyed, so any decoration placed
        // in the container survives a rebuild.
        foreach (Transform child in PartyButtonContainer)
        {
            if (child.gameObject.GetComponent<ScavengingPartyButton>() != null)
            {
                Destroy(child.gameObject);
            }
        }

        List<FieldOccupant> scavengingBuildings = FieldOccupantSystem.GetScavengingBuildings(world);
        // The list background is hidden when no building exists, e.g. 0 buildings leaves only an
        // empty, invisible container.
        ListBackground.enabled = scavengingBuildings.Count > 0;
        foreach (FieldOccupant fieldOccupant in scavengingBuildings)
        {
            ScavengingPartyButton instance = Instantiate(PartyButtonPrefab, PartyButtonContainer);
            instance.Init(fieldOccupant.ID);
            _partyButtons.Add(instance);
        }
    }
}
