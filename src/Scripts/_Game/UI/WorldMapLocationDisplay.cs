using System.Linq;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Logic to show information of the place the player selected in the world map.
/// </summary> 
public class WorldMapLocationDisplay : UIComponent
{
    /// <summary>
    /// Location name label
    /// </summary>
    public TMPro.TextMeshProUGUI TitleLabel;
    
    /// <summary>
    /// Location description label
    /// </summary>
    public TMPro.TextMeshProUGUI DescriptionLabel;
    
    /// <summary>
    /// Scavenging progress bar
    /// </summary>
    [Space]
    public ProgressBar ProgressBar;
    
    /// <summary>
    /// Launch expedition button
    /// </summary>
    public ExposedButton StartExpeditionButton;
    
    /// <summary>
    /// Button to show scavenging decisions
    /// </summary>
    public ExposedButton OpenDecisionButton;
    
    /// <summary>
    /// Show decision timer
    /// </summary>
    public UnityEngine.UI.Image DecisionTimer;
    
    /// <summary>
    /// If there are no squads available, show empty button with tooltip
    /// </summary>
    public GameObject CantStartButtonBlank;
    
    /// <summary>
    /// Tooltip reason: no available squads or place already scavenged
    /// </summary>
    public TMPro.TextMeshProUGUI ButtonBlankLabel;
    
    /// <summary>
    /// Parent for scavenging duration and investment
    /// </summary>
    [Space]
    public GameObject ScavengingDetails;
    
    /// <summary>
    /// Duration label
    /// </summary>
    public TMPro.TextMeshProUGUI DurationLabel;

    [Space]
    /// <summary>
    /// Shown if no building to took the expedition
    /// </summary>
    public GameObject NoScavengingPanel;
    
    /// <summary>
    /// Shown if the location has not been scavenged yet
    /// </summary>
    public GameObject NotYetScavengedPanel;

    /// <summary>
    /// Button to go north
    /// </summary>
    [Space]
    public DirectionCommandButton GoNorthButton;

    /// <summary>
    /// Button to go south
    /// </summary>
    public DirectionCommandButton GoSouthButton;
    
    /// <summary>
    /// CG navigation Accessibility variable
    /// </summary>
    [Space]
    public VerticalNavigator Navigator;

    /// <summary>
    /// Navigation focus border 
    /// </summary>
    public UnityEngine.UI.Image FocusBorder;
    
    /// <summary>
    /// Last selected location
    /// </summary>
    private WorldMapModel _selectedLocation;
    
    /// <summary>
    /// Indicates if the last step was onbu making a decision
    /// </summary>
    private bool _onbuDecides;
    
    /// <summary>
    /// Indicates if this window was shown last frame
    /// </summary>
    private bool _wasShownLastFrame;
    
    #region Init

    /// <summary>
    /// Initializes the component.
    /// </summary>
    /// <param name="world">Game world instance.</param>
    public override void Init(World world)
    {
        //CG
        if (FocusBorder != null)
            FocusBorder.gameObject.SetActive(false);
        
        // Keyboard navigation starts off and is only enabled through the focus action in UpdateUi.
        if (Navigator != null)
        {
            Navigator.Init();
            Navigator.enabled = false;
        }
        //
        GoNorthButton.Init(world,DecidePath);
        GoSouthButton.Init(world,DecidePath);
        // Starts true so the waypoint text says Onbu chooses until a path is picked.
        _onbuDecides = true;
    }

    /// <summary>
    /// Decides and sets global settings depending of the decision
    /// </summary>
    /// <param name="world">World instance</param>
    /// <param name="button">Button(command) pressed</param>
    /// <param name="predecided">This is used when the command is already decided</param>
    /// <param name="result">Decision if it has been predecided (this parameter has sense when predecided = true)</param>
    /// <returns>Decision taken</returns>
    private bool DecidePath(World world, DirectionCommandButton button, bool predecided, bool result)
    {
        // A predecided poll result is taken as is. Otherwise the command is accepted when a random
        // value from its trust check range does not exceed the animal's current trust. The
        // NoAnimalUpkeep debug flag always accepts.
        bool accepted = predecided ? result:
            Game.Data.DebugData.NoAnimalUpkeep ||
            button.Command.GetTrustCheckRange(world).Random() <= world.Animal.Stats[AnimalSystem.Trust];
            
        double pressedTime = world.Time.Time;
        // Both buttons share one cooldown from the same press time. An accepted command only
        // blocks for the animation, while a rejected one blocks for the full command cooldown.
        GoNorthButton.SetOnCoolDown(pressedTime,accepted ? button.AnimationDuration : button.Command.Cooldown,false);
        GoSouthButton.SetOnCoolDown(pressedTime,accepted ? button.AnimationDuration : button.Command.Cooldown,false);
        world.Animal.LastCommandDirectionTime = pressedTime; //careful, important for keeping the state so player can't resest it
        
        bool isNorth = button == GoNorthButton;
        // After a poll, a yes keeps the pressed direction and a no takes the other one. For
        // example, pressing north with a no result selects the bottom path. A local roll always
        // stores the pressed direction, but the path only counts as selected when the command is
        // accepted.
        world.WorldMap.IsTopPathSelected = predecided ? accepted ? isNorth : !isNorth : isNorth;

        // Any poll result selects a path, even a rejected one.
        world.WorldMap.IsFuturePathSelected = predecided | accepted;
        // True only when a poll rejected the command and Onbu took the other way.
        _onbuDecides = !accepted & predecided;
        
        return accepted;
    }
    #endregion

    public bool IsShown(World world)
    {
        bool pauseMenuOpen = Game.SceneReferences.UIRoot.PauseMenu.IsShown();

        // Hidden when nothing or the player marker is selected, while the pause menu is open, and
        // outside the overview camera.
        return world.WorldMap.SelectedObject != null &&
               world.WorldMap.SelectedObject != world.WorldMap.PlayerModel && !pauseMenuOpen && 
               world.CameraMovement.CameraMode == CameraMode.Overview;
    }
    
    public bool IsFocused()
    {
        // Keyboard focus is tracked solely by whether the navigator is enabled.
        return Navigator.enabled;
    }
    
    /// <summary>
    /// Updates the UI visual state.
    /// </summary>
    /// <param name="world">Game world instance.</param>
    public override void UpdateUi(World world)
    {
        // Reset each frame to the poll state before UpdateWayPoint can set it again on hover, so a
        // hover only counts for the current frame.
        world.WorldMap.IsHoveringPath = UISystem.IsTwitchPollRuning();
            
        bool show = IsShown(world);
        
        gameObject.SetActive(show);

        if (show == false)
        {
            // Teardown runs once, on the first hidden frame.
            if (_wasShownLastFrame)
            {
                UISystem.EnableSettingsActionMaps(world,false);
                _wasShownLastFrame = false;
                
                //CG
                Navigator.enabled = false;
                FocusBorder.gameObject.SetActive(false);
            }
            // Tracked while hidden too. The labels are only rewritten when the selection differs
            // from this value.
            _selectedLocation = world.WorldMap.SelectedObject;
            return;
        }
        
        // Re-enabled on every shown frame.
        UISystem.EnableSettingsActionMaps(world,true);
        
        //CG
        //Set focus on CG if player pressed the "tab key"
        if (Game.Settings.GameActionSettings.FocusOnScavengingDetailsAction.action.triggered)
        {
            // The focus action toggles the navigator and its border together.
            if (Navigator.enabled)
            {
                Navigator.enabled = false;
                FocusBorder.gameObject.SetActive(false);
            }
            else
            {
                Navigator.enabled = true;
                FocusBorder.gameObject.SetActive(true);
            }
        }
        
        //Buttons navigation 
        Navigator.UpdateUI();

        //Turn off CG navigation if another button (including CG navigation) has been pressed (or reset pressed)
        if (Game.Settings.GameActionSettings.ResetAction.action.triggered && world.WorldMap.SelectedObject != null)
        {
            // Resetting while something is selected drops keyboard focus.
            Navigator.enabled = false;
            FocusBorder.gameObject.SetActive(false);
        }
        
        // Must run first. The later steps read _selectedLocation, which is non-null here because
        // IsShown requires a selected object.
        UpdateSelectedLocation(world);
        
        UpdateWayPoint(world);
        
        UpdateScavengingLocation(world);

        _wasShownLastFrame = show;
    }

    /// <summary>
    /// Logic for the selection of new locations to show new located information 
    /// </summary>
    /// <param name="world">World instance</param>
    private void UpdateSelectedLocation(World world)
    {
        //Set localization if the new selected location is different of the previous one
        if(_selectedLocation != world.WorldMap.SelectedObject)
        {
            _selectedLocation = world.WorldMap.SelectedObject;

            // Location data takes precedence over event data. Each branch returns so the labels
            // are not overwritten.
            if (_selectedLocation.LocationSetting != null)
            {
                HelperMethods.SetLocalizedString(TitleLabel, _selectedLocation.LocationSetting.Name.ToString());
                HelperMethods.SetLocalizedString(DescriptionLabel, _selectedLocation.LocationSetting.Description.ToString());
                return;
            }

            if (_selectedLocation.EventSetting != null)
            {
                HelperMethods.SetLocalizedString(TitleLabel, _selectedLocation.EventSetting.Name.ToString());
                HelperMethods.SetLocalizedString(DescriptionLabel, _selectedLocation.EventSetting.Description.ToString());
                return;
            }
            
            // Waypoints only set the title here. UpdateWayPoint rewrites the description every
            // frame.
            if (_selectedLocation.IsWaypoint)
            {
                HelperMethods.SetLocalizedString(TitleLabel, LocalizationManager.GetTermTranslation("MainScene/Scavenging/Crossroad"));
            }
        }
    }

    /// <summary>
    /// Logic for the scavenging location
    /// </summary>
    /// <param name="world">World instance</param>
    private void UpdateScavengingLocation(World world)
    {
        // Update location details if it's currently on Locations
        if (_selectedLocation.LocationSetting != null && _selectedLocation.Tile != null) //Only if scavengeable place 
        {
            bool anyScavengingBuilding = FieldOccupantSystem.GetScavengingBuildings(world)
                .Count > 0;

            ScavengingDetails.SetActive(false);
            OpenDecisionButton.SetActive(false);
            // Without any scavenging building, this panel is shown in place of the expedition
            // controls.
            NoScavengingPanel.SetActive(!anyScavengingBuilding);
            NotYetScavengedPanel.SetActive(false);
            
            ScavengingMission mission = Game.Settings.ScavengingMissions[(int)_selectedLocation.Tile.MissionId];
            float missionDuration = FieldOccupantSystem.CalculateMissionDuration(world, mission, _selectedLocation.transform.position);
            DurationLabel.text = TimeSystem.GetTimeString(missionDuration);
            
            //Activate/deactivate scavenging/expedition button 
            if (_selectedLocation.Tile.MissionStarted) //this means it IS selectable, it means missionID is different to None
            {
                StartExpeditionButton.SetActive(false);
                CantStartButtonBlank.SetActive(false);
                FieldOccupantID buildingId = _selectedLocation.Tile.ScavengingBuilding;
                // A negative result hides both the progress bar and the decision button.
                float progress = FieldOccupantSystem.GetScavengingProgress(world, buildingId);
                
                if (progress >= 0)
                {
                    ProgressBar.gameObject.SetActive(true);
                    string statusString = LocalizationManager.GetTermTranslation("Enums/WorkType/Scavenging");

                    // Zero progress means the party is still being formed.
                    if (progress <= 0)
                    {
                        statusString = LocalizationManager.GetTermTranslation("MainScene/Scavenging/FormingParty");
                    }

                    //Bring up the decision 
                    if (progress >= 1 && mission.Outcome.Decision.Enabled && mission.Outcome.Decision.Postponable)
                    {
                        // A finished mission with a postponable decision swaps the progress bar
                        // for the decision button and its timer.
                        ProgressBar.gameObject.SetActive(false);
                        OpenDecisionButton.SetActive(true);
                        GlobalEventData data = world.GlobalEvents.ActiveEvents.FirstOrDefault(ed =>
                            ed.ScavengingBuildingId == buildingId);
                        if (data != null)
                        {
                            
                            // For example, 45 s into a 90 s window leaves 1 - 45/90 = 0.5 of the
                            // timer, clamped at 0 once it runs out.
                            float percentTimeLeft = (float)(1 - (world.Time.Time - data.StartTime) /
                                mission.Outcome.Decision.DecisionDuration);
                            DecisionTimer.fillAmount = Mathf.Max(percentTimeLeft,0);

                            if (OpenDecisionButton.Pressed())
                            {
                                GlobalEventData activeEventData = world.GlobalEvents.ActiveEvents.FirstOrDefault(
                                    c =>c.ScavengingBuildingId == buildingId.ID);
                                    
                                if (activeEventData != null)
                                {
                                    // Clearing the selection makes IsShown false, so this window
                                    // hides from the next frame while the decision panel is open.
                                    world.WorldMap.SelectedObject = null;
                                    
                                    UISystem.CloseAllOtherWindows(null, world);
                                    //call decision panel open call
                                    UISystem.ShowDecisionPanel(world, activeEventData);
                                }
                            }
                        }
                    }
                    
                    // Progress is shown out of 100 and truncated, so 0.456 shows as 45.
                    ProgressBar.UpdateUi(statusString, 100, (int)(progress * 100));
                }
                else
                {
                    OpenDecisionButton.SetActive(false);
                    ProgressBar.gameObject.SetActive(false);                    
                }
            }
            else //is selectable, but no progress -> does not have a mission in progress: button shown if mission can be started
            {
                ProgressBar.gameObject.SetActive(false);
                OpenDecisionButton.SetActive(false);

                bool anyAvailableSquad = FieldOccupantSystem.GetNumberOfAvailableScavengingSquads(world, mission) > 0;
                // A location can only be scavenged while it has not been visited.
                bool timesVisitedLessThanOne = _selectedLocation.Tile.TimesVisited < 1;
                
                ScavengingDetails.SetActive(anyAvailableSquad && timesVisitedLessThanOne);
                StartExpeditionButton.SetActive(anyAvailableSquad && timesVisitedLessThanOne);
                // The already-scavenged message wins over the no-party message when both apply.
                CantStartButtonBlank.SetActive(!anyAvailableSquad || !timesVisitedLessThanOne);
                HelperMethods.SetLocalizedString(ButtonBlankLabel,
                    !timesVisitedLessThanOne
                        ? LocalizationManager.GetTermTranslation("MainScene/Scavenging/AlreadyScavenged")
                        : LocalizationManager.GetTermTranslation("MainScene/Scavenging/NoPartyAvailable"));
                
                //Player starts the mission "Go for an expedition"
                if (StartExpeditionButton.Pressed() && _selectedLocation.LocationSetting != null &&
                    _selectedLocation.Tile != null && !_selectedLocation.Tile.MissionStarted)
                {
                    FieldOccupantID squad = FieldOccupantSystem.GetAvailableScavengingSquad(world, mission);
                    
                    _selectedLocation.Tile.StartMission(world, squad);

                    // The widgets switch at once so the bar reads forming party on the press
                    // frame, before the tile reports MissionStarted.
                    StartExpeditionButton.SetActive(false);
                    ProgressBar.gameObject.SetActive(true);
                    ProgressBar.UpdateUi(LocalizationManager.GetTermTranslation("MainScene/Scavenging/FormingParty"), 100, 0);
                }
            }
            
            
        }
        else //Not a scavenging place/event: unselect 
        {
            CantStartButtonBlank.SetActive(false);
            ScavengingDetails.SetActive(false);
            NoScavengingPanel.SetActive(false);
            NotYetScavengedPanel.SetActive(false);
            StartExpeditionButton.SetActive(false);
            OpenDecisionButton.SetActive(false);
            ProgressBar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Logic for waypoints in the map
    /// </summary>
    /// <param name="world">World instance</param>
    private void UpdateWayPoint(World world)
    {
        if (_selectedLocation.IsWaypoint)
        {
            //Localization string
            HelperMethods.SetLocalizedString(DescriptionLabel, "");
            
            //Conditions for showing the buttons indicating the path
            bool anyStructureExists = WorldUtil.HasOccupant(world, BuildingFunction.HornTower, out bool activeHornTower, out bool finishedHornTowerHornTower);
            
            // Only the current waypoint offers a choice. Past and future waypoints show a fixed
            // text.
            if (_selectedLocation == world.WorldMap.NextWaypoint.Model) //it's the current waypoint
            {
                //It's the current waypoint: 3 choices
                // - horn tower is not completed or don't exists: text and path buttons hidden
                // - the structure exists, but it's not active: not available
                // - everything fine: path buttons available and text showing
                GoNorthButton.gameObject.SetActive(anyStructureExists && activeHornTower && finishedHornTowerHornTower);
                // Both buttons need a horn tower that exists, is active and is finished.
                GoSouthButton.gameObject.SetActive(anyStructureExists && activeHornTower && finishedHornTowerHornTower);
                
                if (anyStructureExists && activeHornTower && finishedHornTowerHornTower)
                {
                    // Button updates, including press handling and the trust roll, only run while
                    // the tower condition holds.
                    GoNorthButton.UpdateUi(world);
                    GoSouthButton.UpdateUi(world);
                    
                    //UpdatePathReason Localization text 
                    if(world.WorldMap.IsFuturePathSelected)
                        HelperMethods.SetLocalizedString(DescriptionLabel, LocalizationManager.GetTermTranslation("MainScene/Scavenging/ChoosePath"));
                    else if(_onbuDecides)
                        HelperMethods.SetLocalizedString(DescriptionLabel, LocalizationManager.GetTermTranslation("MainScene/Scavenging/OnbuChoosePath"));
                }
                else if (!anyStructureExists)
                {
                    HelperMethods.SetLocalizedString(DescriptionLabel,
                        LocalizationManager.GetTermTranslation("MainScene/Scavenging/BuildHornTower"));
                }
                else
                {
                    HelperMethods.SetLocalizedString(DescriptionLabel,
                        LocalizationManager.GetTermTranslation("MainScene/Scavenging/ActivateTower"));
                }

                //Show off buttons that has been decided
                if (world.WorldMap.IsFuturePathSelected)
                {
                    // Once a path is chosen both buttons show it, with the top path marked on the
                    // north button.
                    GoNorthButton.Button.Toggle(world.WorldMap.IsTopPathSelected);
                    GoSouthButton.Button.Toggle(!world.WorldMap.IsTopPathSelected);
                }
                else
                {
                    GoNorthButton.Button.Toggle(false);
                    GoSouthButton.Button.Toggle(false);
                }

                //Set is hover flag for knowing if anyone is hovering over it (for the map route and label)
                if (GoNorthButton.Button.IsHover())
                {
                    world.WorldMap.IsHoveringPath = true;
                    world.WorldMap.IsHoveringTopPath = true;
                }

                // South is read after north, so if both report hover the bottom path wins.
                if (GoSouthButton.Button.IsHover())
                {
                    world.WorldMap.IsHoveringPath = true;
                    world.WorldMap.IsHoveringTopPath = false;
                }
            }
            else //It's either a past choosed waypoint or a possible future waypoint (not to be chosen yet)
            {
                HelperMethods.SetLocalizedString(DescriptionLabel,
                    LocalizationManager.GetTermTranslation("MainScene/Scavenging/PastDecision"));
                GoNorthButton.gameObject.SetActive(false);
                GoSouthButton.gameObject.SetActive(false);
            }
        }
        else //Not a waypoint
        {
            GoNorthButton.gameObject.SetActive(false);
            GoSouthButton.gameObject.SetActive(false);
        }
    }
}
