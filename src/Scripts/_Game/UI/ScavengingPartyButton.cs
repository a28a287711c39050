using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Settings;

/// <summary>
/// Button wrapper around the scavenging building to display the mission progress.
/// </summary>
public class ScavengingPartyButton : MonoBehaviour
{
    /// <summary>
    /// Button that triggers the building interaction action.
    /// </summary>
    public ExposedButton Button;
    
    /// <summary>
    /// Tooltip container that is shown on hover on the button.
    /// </summary>
    public GameObject HoverTooltip;
    
    /// <summary>
    /// Label that renders the tooltip text.
    /// </summary>
    public TMPro.TextMeshProUGUI TooltipText;

    /// <summary>
    /// Image that is shown when the building is unlocked but not yet built.
    /// </summary>
    public Image ReadyBorder;

    /// <summary>
    /// Image that is used for rendering the mission progress.
    /// </summary>
    public Image MissionProgressBar;

    /// <summary>
    /// Image that is used for rendering the construction progress.
    /// </summary>
    public Image ConstructionProgressBar;

    /// <summary>
    /// Image that is used for rendering an icon representing the current status of the building.
    /// </summary>
    public Image StatusImage;
    
    /// <summary>
    /// Sprite that is shown when the building is not yet built.
    /// </summary>
    public Sprite UnderConstructionSprite;
    
    /// <summary>
    /// Sprite that is shown when the building is not fully manned.
    /// </summary>
    public Sprite NotEnoughWorkerSprite;

    /// <summary>
    /// Sprite that is shown while a mission is in progress.
    /// </summary>
    public Sprite MissionInProgressSprite;

    /// <summary>
    /// Sprite that is shown when the building is built and ready function.
    /// </summary>
    public Sprite ReadySprite;

    /// <summary>
    /// Sprite that is shown when workers are on the way to the building.
    /// </summary>
    public Sprite WorkerOnWaySprite;
    
    /// <summary>
    /// Sprite that is shown when a mission is complete and the player should make a decision.
    /// </summary>
    public Sprite DecideSprite;
    
    /// <summary>
    /// Id of the scavenging building that this button is controlling.
    /// </summary>
    private FieldOccupantID _scavengingBuildingId;

    /// <summary>
    /// Only the id is kept. The building is looked up again on every UpdateUI, and the button
    /// destroys itself once the lookup fails.
    /// </summary>
    public void Init(FieldOccupantID occupant)
    {
        _scavengingBuildingId = occupant;
    }

    /// <summary>
    /// Updates the UI of the button.
    /// </summary>
    /// <param name="world">World instance.</param>
    public unsafe void UpdateUI(World world)
    {
        //Get the building associated with this button.
        if (WorldUtil.GetFieldOccupant(world, _scavengingBuildingId, out FieldOccupant building))
        {
            // Branches are checked in priority order. A running scavenging job wins over the
            // ready, construction, deconstruction and staffing states, and only the first match
            // updates the widgets.
            string statusText = "";
            
            //Update mission progress bar.
            if (building.Cold->Work.Type == WorkType.Scavenging)
            {
                StatusImage.enabled = true;
                StatusImage.sprite = MissionInProgressSprite;

                ConstructionProgressBar.fillAmount = 1;
                // Work.Percentage runs from 0 to 1 and is reused directly as the fill amount.
                MissionProgressBar.fillAmount = building.Cold->Work.Percentage;
                ReadyBorder.enabled = false;
                // At 0 the squad has not started working yet, so it reads as on the way.
                statusText = building.Cold->Work.Percentage <= 0
                    ? LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/OnTheWay")
                    : LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/InProgress");
                //Check if the mission is done
                if (building.Cold->Work.Percentage >= 1)
                {
                    // ScavengingMissionId is cast to an index into ScavengingMissions and must lie
                    // within that list.
                    ScavengingMission mission =
                        Game.Settings.ScavengingMissions[(int)building.Cold->ScavengingMissionId];
                    // Only decisions that can be postponed wait at the building. Otherwise the bar
                    // simply stays full.
                    if (mission.Outcome.Decision.Enabled && mission.Outcome.Decision.Postponable)
                    {
                        GlobalEventData data = world.GlobalEvents.ActiveEvents.FirstOrDefault(ed =>
                            ed.ScavengingBuildingId == building.ID);
                        // Without a matching active event the bar keeps the full mission progress.
                        if (data != null)
                        {
                            // Fraction of the decision window left. For example, 15 s into a 60 s
                            // window gives 1 - 15/60 = 0.75. Past the end the value goes negative
                            // and is clamped to 0 below.
                            float timeLeft =
                                (float)(1 - (world.Time.Time - data.StartTime) / mission.Outcome.Decision
                                    .DecisionDuration);
                            MissionProgressBar.fillAmount = Mathf.Max(0, timeLeft);
                        }

                        statusText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/AwaitingDecision");
                        StatusImage.sprite = DecideSprite;
                       
                        if (Button.Pressed())
                        {
                            // Other windows are closed first so the decision panel opens alone.
                            UISystem.CloseAllOtherWindows(null, world);
                            //Show the stat window if it's not open already 
                            UISystem.ShowDecisionPanel(world, data);
                        }
                    }
                }
            }
            else if (FieldOccupantSystem.IsReadyToScavenge(world, building)) 
            {
                StatusImage.enabled = true;

                StatusImage.sprite = ReadySprite;
                
                ReadyBorder.enabled = true;
                statusText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/Ready");
                
            }
            else if ((building.State == FieldOccupantState.Construction || building.State == FieldOccupantState.MaterialGather) && building.Cold->Work.Percentage < 1)
            {
                // Construction and material gathering share Work.Percentage. At 1 this branch no
                // longer matches and the later states take over.
                StatusImage.enabled = true;
                
                ConstructionProgressBar.fillAmount = building.Cold->Work.Percentage;
                ReadyBorder.enabled = false;
                MissionProgressBar.fillAmount = 0;
                StatusImage.sprite = UnderConstructionSprite;
                // The term is fetched without RTL handling and filled with the building name.
                // FixRTL_IfNeeded then runs once over the whole string, which is why the name uses
                // ToStringNoRTL.
                statusText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/UnderConstruction", false);
                LocalizationManager.ApplyLocalizationParams(ref statusText, "Building",
                    building.Settings.Name.ToStringNoRTL());
                statusText = LocalizationManager.FixRTL_IfNeeded(statusText);
            }
            else if (building.State == FieldOccupantState.Deconstruction)
            {
                StatusImage.enabled = true;
                ConstructionProgressBar.fillAmount = 0;
                ReadyBorder.enabled = false;
                MissionProgressBar.fillAmount = 0;
                StatusImage.sprite = UnderConstructionSprite;
                statusText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/Deconstruction", false);
                LocalizationManager.ApplyLocalizationParams(ref statusText, "Building",
                    building.Settings.Name.ToStringNoRTL());
                statusText = LocalizationManager.FixRTL_IfNeeded(statusText);
            }
            else if (building.State == FieldOccupantState.Complete && !building.Disabled && building.WorkerCount < building.Settings.Building.MinWorkerCount)
            {
                // A complete, enabled building below MinWorkerCount is reported before the
                // workers-on-the-way check.
                StatusImage.enabled = true;
                
                ConstructionProgressBar.fillAmount = 0;
                ReadyBorder.enabled = false;
                MissionProgressBar.fillAmount = 0;
                StatusImage.sprite = NotEnoughWorkerSprite;
                statusText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/NoWorkers");
            }
            else if (building.State == FieldOccupantState.Complete && !building.AreAllWorkersEmployed(world))
            {
                StatusImage.enabled = true;
                
                ConstructionProgressBar.fillAmount = 0;
                ReadyBorder.enabled = false;
                MissionProgressBar.fillAmount = 0;
                StatusImage.sprite = WorkerOnWaySprite;
                statusText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/OnTheWay");
            }
            else 
            {
                // Fallback for every other state, including disabled buildings: no status icon and
                // both bars empty.
                StatusImage.enabled = false;

                ConstructionProgressBar.fillAmount = 0;
                ReadyBorder.enabled = false;
                MissionProgressBar.fillAmount = 0;
                statusText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/Disabled", false);
                LocalizationManager.ApplyLocalizationParams(ref statusText, "Building",
                    building.Settings.Name.ToStringNoRTL());
                statusText = LocalizationManager.FixRTL_IfNeeded(statusText);
            }

            //Update tooltip.
            if (Button.IsHover())
            {
                // The tooltip text comes from whichever branch matched this frame.
                HoverTooltip.SetActive(true);
                TooltipText.text = statusText;
            }
            else
            {
                HoverTooltip.SetActive(false);
            }
        }
        else
        {
            //Delete scavenging building panel because the occupant the panel refer 
            //to does not exists anymore
            Destroy(gameObject);
        }
    }
}
