/*
 * Drives one animal mission button. Init fills the labels, icon and cost grid from an
 * AnimalMission, hides the button until its research is unlocked, and resets a stale delayed
 * cooldown loaded from the world. Each UpdateUi call picks, among the aggregators passed in, the
 * idle complete building with the smallest resource shortfall. It then builds a warning text from
 * building states, mission conditions and the cooldown, and enables the button only when a start
 * is possible. Pressing the button sends that building's workers on the mission and, for missions
 * with a cooldown, writes a delayed registration into world.Animal.AnimalMissionCooldowns, which
 * UpdateData later resyncs from. The detail panel may be moved under a separate tooltip parent,
 * and OnDestroy then removes it.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using I2.Loc;
using Assets.Scripts.Settings;

public class AnimalMissionButton : AnimalInteractionButton
{
    /// <summary>
    /// Settings of the building type whose instances can run this mission; AnimalBuildingFilter
    /// matches buildings against these settings.
    /// </summary>
    private OccupantSettings _occupantSettings;
    private AnimalMission _mission;
    public ConditionGrid MissionCostGrid;
    public TextMeshProUGUI WarningLabel;
    public GameObject GamepadHighlighter;
    /// <summary>
    /// When _onlyOneBuilding is set, only this building is a candidate, and the cooldown message
    /// compares the requester against it.
    /// </summary>
    private FieldOccupantID _building;
    private bool _onlyOneBuilding;
    private Transform _toolTipParent;
    /// <summary>
    /// Cleared the first time the detail panel is shown, so the reparenting and on-screen
    /// correction happen only once.
    /// </summary>
    private bool _firstTimeShown = true;
    /// <summary>
    /// Corner buffers reused by CheckedIfPopupIsOnScreenAndMoveIfNecessairy for the panel's and the
    /// canvas's world corners.
    /// </summary>
    private Vector3[] _corners = new Vector3[4];
    private Vector3[] _cornersCanvas = new Vector3[4];

    public unsafe void Init(World world, Transform tooltipParent, OccupantSettings occupantSettings, AnimalMission mission, FieldOccupantID onlyThisBuilding)
    {
        // A null mission returns before any field or label is set.
        if (mission == null)
        {
            return;
        }
        // FieldOccupantID.None means any building matching _occupantSettings may run the mission.
        if (onlyThisBuilding != FieldOccupantID.None)
        {
            _onlyOneBuilding = true;
            _building = onlyThisBuilding;
        }


        _occupantSettings = occupantSettings;
        _mission = mission;
        _toolTipParent = tooltipParent;

        NameLabel.SetLocalizedString(_mission.Title.ToString());
        DescriptionLabel.SetLocalizedString(_mission.Description.ToString());
        Icon.sprite = _mission.Icon;

        MissionCostGrid.InitFromConditions(world, _mission.RequiredResources, _mission.AnimalStatConditions.ToArray(), _mission.AnimalMovementStateConditions.ToArray());

        DetailPanel.SetActive(false);

        // UpdateUi repeats this research check, so the button appears once the research becomes
        // unlocked.
        if (_mission.NeedsResearch && !world.Research.IsUnlocked(mission.RequiredResearch))
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }

        // Stays disabled until UpdateUi finds a building that can start the mission.
        Button.interactable = false;


        // handle loading missison start times to clean up bugs created by missing references
        CooldownRegistration cooldown = world.Animal.AnimalMissionCooldowns[(int)_mission.ID];
        
        // A delayed registration is reset when it names no requester, when the requester no longer
        // exists, or when the requester has work type None.
        if (cooldown.Delayed && cooldown.Requester == FieldOccupantID.None)
        {
            ResetCooldown(cooldown);
        }
        else if (cooldown.Delayed)
        {
            if (WorldUtil.GetFieldOccupant(world, cooldown.Requester, out FieldOccupant building))
            {
                if (building.Cold->Work.Type == WorkType.None)
                {
                    ResetCooldown(cooldown);
                }
            }
            else
            {
                ResetCooldown(cooldown);
            }
        }

        // Sets the button's cooldown from the registration's start time, length and delayed flag,
        // after any reset.
        SetOnCoolDown(cooldown.StartTime, cooldown.Cooldown, cooldown.Delayed);
    }


    /// <summary>
    /// Sets the delayed flag to false, the start time to zero and the requester to None on the
    /// registration passed in.
    /// </summary>
    private void ResetCooldown(CooldownRegistration cooldown)
    {
        cooldown.Delayed = false;
        cooldown.StartTime = 0;
        cooldown.Requester = FieldOccupantID.None;
    }

    private void CheckedIfPopupIsOnScreenAndMoveIfNecessairy()
    {
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, in that order,
        // for both the panel and the strategy canvas.
        DetailPanel.GetComponent<RectTransform>().GetWorldCorners(_corners);
        Game.SceneReferences.UIRoot.StrategyUiCanvasGroup.gameObject.GetComponent<RectTransform>().GetWorldCorners(_cornersCanvas);
        Vector3 condition = Vector3.zero;

        for (int i = 0; i < _corners.Length; i++)
        {
            Vector3 newV = _corners[i] - _cornersCanvas[i];

            // The sign flips make a negative component mean the panel sticks out. Right corners
            // (2, 3) flip x and top corners (1, 2) flip y, so each difference points inward while
            // the corner is inside.
            if (i >= 2)
            {
                newV.x *= -1;
            }
            if ((i == 1 || i == 2))
            {
                newV.y *= -1;
            }

            if (newV.x < 0)
            {
                // The offset pushes the panel back inside. A top-right panel corner at x 1100
                // against a canvas edge at 1000 gives newV.x -100, a shift of 100 to the left; a
                // left overflow gives a positive shift. A later corner that overflows on the same
                // axis overwrites the earlier value.
                condition.x = i >= 2 ? newV.x : -newV.x;
            }

            if (newV.y < 0)
            {
                condition.y = (i == 1 || i == 2) ? newV.y : -newV.y;
            }

        }
        // Moves the panel once by the combined x and y correction.
        DetailPanel.transform.position += condition;
    }


    public override float GetButtonWidth()
    {
        return GetComponent<RectTransform>().rect.width;
    }


    private bool AnimalBuildingFilter(FieldOccupant_Hot o)
    {
        return o.Settings == _occupantSettings;
    }


    public override unsafe void UpdateUi(World world, params ResourceAggregator[] aggregators)
    {
        base.UpdateUi(world, aggregators);

        // With null aggregators only the base update runs, and nothing below is refreshed.
        if (aggregators == null)
        {
            return;
        }

        if (_mission.NeedsResearch && !world.Research.IsUnlocked(_mission.RequiredResearch))
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }

        string missionWarning = string.Empty;
        bool canStartMission = false;
        FieldOccupantID occupant = FieldOccupantID.None;
        List<FieldOccupant> buildings = new List<FieldOccupant>();

        // The candidates are either the single assigned building, if it still exists, or every
        // building whose settings equal _occupantSettings.
        if (_onlyOneBuilding)
        {
            if (WorldUtil.GetFieldOccupant(world, _building, out FieldOccupant building))
            {
                buildings.Add(building);
            }
            else
            {
                canStartMission = false;
            }
        }
        else
        {
            buildings.AddRange(FieldOccupantSystem.GetBuildings(world, AnimalBuildingFilter));
        }

        // Starts at int.MaxValue so any qualifying aggregator wins. If none qualifies, the index
        // stays -1 and agg becomes null.
        int lowestMissionCost = int.MaxValue;
        int currentMostValuableAggregator = -1;
        for (int i = 0; i < aggregators.Length; i++)
        {
            int currentMissionCost = 0;
            FieldOccupant building = buildings.FirstOrDefault(b => b.ID == aggregators[i].OccupantId);

            // Only complete, enabled buildings that have a real ID and no current work compete.
            if (building.State == FieldOccupantState.Complete && !building.Disabled && building.ID != FieldOccupantID.None && building.Cold->Work.Type == WorkType.None)
            {
                // The cost is the summed shortfall per required resource, clamped at zero. Needing
                // 10 wood and 5 stone while holding 7 wood and 8 stone gives 3 + 0 = 3, so a cost
                // of 0 means every requirement is covered.
                if (_mission.RequiredResources.Length > 0)
                {
                    foreach (ResourceAmount missionCost in _mission.RequiredResources)
                    {
                        (ResourceID, int) resource = aggregators[i].Resources.FirstOrDefault(r => r.Item1 == missionCost.Resource.ResourceID);
                        currentMissionCost += Mathf.Max(0, missionCost.Amount - resource.Item2);
                    }
                }
                else
                {
                    // Without required resources, the cost is the total amount held, so the
                    // aggregator holding the least wins.
                    currentMissionCost = aggregators[i].Resources.Select(r => r.Item2).Sum();
                }

                // The strict comparison keeps the earliest aggregator on ties.
                if (currentMissionCost < lowestMissionCost)
                {
                    lowestMissionCost = currentMissionCost;
                    currentMostValuableAggregator = i;
                }
            }
        }

        ResourceAggregator agg = currentMostValuableAggregator >= 0 ? aggregators[currentMostValuableAggregator] : null;

        if (agg != null)
        {
            MissionCostGrid.UpdateConditions(world, agg);
        }

        if (buildings.Count > 0)
        {
            // On this path the chosen building must still exist and pass IsReadyForAnimalMission.
            // Otherwise the else branch explains, per building state, why no building is usable.
            if (agg != null && WorldUtil.GetFieldOccupant(world, agg.OccupantId, out FieldOccupant building) && FieldOccupantSystem.IsReadyForAnimalMission(world, building))
            {
                bool onlyShowLowResMessage = true;
                // A positive lowest shortfall or an unmet stat or movement condition adds a
                // warning and blocks the start. Only when neither applies can the mission start
                // from agg's building.
                if (_mission.RequiredResources.Length > 0 && lowestMissionCost > 0)
                {
                    AddTextLineToString(ref missionWarning, 0,
                        LocalizationManager.GetTranslation("MainScene/AnimalView/MissionNotEnoughResources"), false);
                    onlyShowLowResMessage = false;
                }
                if (!ConditionHelper.AreValid(_mission.AnimalStatConditions, world) || !ConditionHelper.AreValid(_mission.AnimalMovementStateConditions, world))
                {
                    AddTextLineToString(ref missionWarning, 0,
                        LocalizationManager.GetTranslation("MainScene/AnimalView/MissionAnimalConditionsNotMet"), false);
                    onlyShowLowResMessage = false;
                }

                if (onlyShowLowResMessage)
                {
                    canStartMission = true;
                    occupant = agg.OccupantId;

                    // The translation is fetched without the RTL fix so the Building parameter is
                    // substituted first, and RTL is then applied to the finished string.
                    string missionReady = LocalizationManager.GetTranslation("MainScene/AnimalView/MissionReady", FixForRtl: false);
                    LocalizationManager.ApplyLocalizationParams(ref missionReady, "Building", _occupantSettings.Name.ToStringNoRTL());
                    missionReady = LocalizationManager.FixRTL_IfNeeded(missionReady);
                    missionWarning = missionReady;
                }
            }
            else
            {
                // Passed as showCount, so the counts prefix each line only when the building's
                // mission is not shown in the strategy view.
                bool dynamicSize = !_occupantSettings.Building.Mission.ShowInStrategyView;
                // Each block below adds one line per blocking state, with the count of matching
                // buildings. The filters are not exclusive: a damaged building that is also
                // disabled is counted in two lines.
                FieldOccupant[] constricting = buildings.Where(b => b.State == FieldOccupantState.Construction || b.State == FieldOccupantState.MaterialGather || b.State == FieldOccupantState.CleanConstructionSite || b.State == FieldOccupantState.CleanConstructionSite).ToArray();
                if (constricting.Any())
                {
                    AddTextLineWithBuildingToString(ref missionWarning, constricting.Count(),
                    LocalizationManager.GetTranslation("MainScene/AnimalView/MissionBuildingConstrutction", FixForRtl: false),
                    _occupantSettings.Name.ToStringNoRTL(), dynamicSize);
                }

                FieldOccupant[] deconstructing = buildings.Where(b => b.State == FieldOccupantState.Deconstruction).ToArray();
                if (deconstructing.Any())
                {
                    AddTextLineWithBuildingToString(ref missionWarning, deconstructing.Count(),
                    LocalizationManager.GetTranslation("MainScene/AnimalView/MissionBuildingDeconstrutction", FixForRtl: false),
                    _occupantSettings.Name.ToStringNoRTL(), dynamicSize);
                }

                FieldOccupant[] damaged = buildings.Where(b => b.State == FieldOccupantState.Damaged).ToArray();
                if (damaged.Any())
                {
                    AddTextLineWithBuildingToString(ref missionWarning, damaged.Count(),
                LocalizationManager.GetTranslation("MainScene/AnimalView/MissionBuildingDamaged", FixForRtl: false),
                _occupantSettings.Name.ToStringNoRTL(), dynamicSize);
                }

                FieldOccupant[] noWorkerEmployed = buildings.Where(b => b.State == FieldOccupantState.Complete && !b.Disabled &&
                                            b.Cold->Work.Type == WorkType.None && b.WorkerCount < b.Settings.Building.MinWorkerCount).ToArray();
                if (noWorkerEmployed.Any())
                {
                    AddTextLineWithBuildingToString(ref missionWarning, noWorkerEmployed.Count(),
                LocalizationManager.GetTranslation("MainScene/AnimalView/MissionBuildingMissWorkers", FixForRtl: false),
                _occupantSettings.Name.ToStringNoRTL(), dynamicSize);
                }

                FieldOccupant[] jobTasks = buildings.Where(b => b.State == FieldOccupantState.Complete && b.Cold->Work.Type == WorkType.None && !b.AreAllWorkersEmployed(world)).ToArray();
                if (jobTasks.Any())
                {
                    AddTextLineWithBuildingToString(ref missionWarning, jobTasks.Count(),
                LocalizationManager.GetTranslation("MainScene/AnimalView/MissionBuildingWaitWorkers", FixForRtl: false),
                _occupantSettings.Name.ToStringNoRTL(), dynamicSize);
                }

                FieldOccupant[] disabled = buildings.Where(b => b.Disabled).ToArray();
                if (disabled.Any())
                {
                    AddTextLineWithBuildingToString(ref missionWarning, disabled.Count(),
                LocalizationManager.GetTranslation("MainScene/AnimalView/MissionBuildingDisabled", FixForRtl: false),
                _occupantSettings.Name.ToStringNoRTL(), dynamicSize);
                }


            }
        }
        else
        {
            // When there is no candidate building at all, this single message is shown.
            missionWarning += LocalizationManager.GetTranslation("MainScene/AnimalView/MissionBuildingOccupied");
        }

        bool isOnCooldown = IsOnCooldown(world);

        if (isOnCooldown)
        {
            // A delayed cooldown means a building is still preparing the mission. When this button
            // is tied to one building that is not the requester, the other-building message is
            // shown.
            if (_delayed)
            {
                if (_onlyOneBuilding && world.Animal.AnimalMissionCooldowns[(int)_mission.ID].Requester != _building.ID)
                {
                    AddTextLineToString(ref missionWarning, 0, LocalizationManager.GetTranslation("MainScene/AnimalView/PrepareMissionOtherBuilding"), false);
                }
                else
                {
                    AddTextLineToString(ref missionWarning, 0, LocalizationManager.GetTranslation("MainScene/AnimalView/PrepareMission"), false);
                }
            }
            else
            {
                // Remaining time is the cooldown minus the elapsed time. A 120 s cooldown started
                // at 30 with the clock at 75 leaves 75 s, floored for the min:sec text.
                float timeLeft = (float)(_cooldown - (world.Time.Time - _startTime));
                // While the countdown runs, a start is allowed only with the NoAnimalUpkeep debug
                // flag, which overrides the readiness result above.
                canStartMission = Game.Data.DebugData.NoAnimalUpkeep;

                string missionCoolDown = HelperMethods.GetTotalTimeMinSecString(
                    new TimeSpan(0, 0, Mathf.FloorToInt(timeLeft)));

                missionCoolDown = LocalizationManager.FixRTL_IfNeeded(missionCoolDown);

                AddTextLineToString(ref missionWarning, 0, missionCoolDown, false);
            }
        }

        bool forceWhenInDebugMode = false;

        // In that debug mode the cooldown is ignored unless the chosen building is already on an
        // animal mission.
        if (Game.Data.DebugData.NoAnimalUpkeep && agg != null && WorldUtil.GetFieldOccupant(world, agg.OccupantId, out FieldOccupant debugBuilding))
        {
            forceWhenInDebugMode = debugBuilding.Cold->Work.Type != WorkType.AnimalMission;
        }

        Button.interactable = canStartMission && (forceWhenInDebugMode || !isOnCooldown);

        // The warning text is shown only while the button cannot be pressed.
        WarningLabel.SetLocalizedString(Button.interactable ? string.Empty : missionWarning);

        string description = _mission.Description.ToString();
        DescriptionLabel.SetLocalizedString(description);

        bool isSelected = EventSystem.current.currentSelectedGameObject == Button.gameObject;
        // The single bar binds tighter than &&. The panel therefore shows when the button is
        // hovered or selected and there is something to say: a blocked start, a description or a
        // warning.
        DetailPanel.SetActive(UISystem.IsHover(Button, world) | isSelected && (!canStartMission || !string.IsNullOrWhiteSpace(description) || !string.IsNullOrWhiteSpace(missionWarning)));
        GamepadHighlighter.SetActive(isSelected && UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad);

        // On first display, the panel is moved under the tooltip parent, if one is set, and pushed
        // back inside the canvas.
        if (DetailPanel.activeSelf && _firstTimeShown)
        {
            _firstTimeShown = false;
            if (_toolTipParent != null)
            {
                DetailPanel.transform.SetParent(_toolTipParent);
            }
            CheckedIfPopupIsOnScreenAndMoveIfNecessairy();
        }

        // occupant is set only on the ready path, so a press acts on the building chosen as agg.
        if (Button.Pressed() && canStartMission)
        {
            if (WorldUtil.GetFieldOccupant(world, occupant, out FieldOccupant building))
            {
                FieldOccupantSystem.SendWorkersOnAnimalMission(world, building, _mission);

                // deselect the occupant because it will be removed 
                // from the hierarchy by the animalview which makes the game sad
                Button.ForceHover(false);
                Button.ForcePressed(false);

                // The registration is stored as delayed, with this building as requester. Init and
                // UpdateData read these fields to restore or resync the cooldown.
                if (_mission.Cooldown > 0)
                {
                    world.Animal.AnimalMissionCooldowns[(int)_mission.ID].StartTime = world.Time.Time;
                    world.Animal.AnimalMissionCooldowns[(int)_mission.ID].Cooldown = _mission.Cooldown;
                    world.Animal.AnimalMissionCooldowns[(int)_mission.ID].Delayed = true;
                    world.Animal.AnimalMissionCooldowns[(int)_mission.ID].Requester = building.ID;

                    SetOnCoolDown(world.Animal.AnimalMissionCooldowns[(int)_mission.ID]);
                }
            }
        }
    }


    public override void UpdateData(World world)
    {
        base.UpdateData(world);

        CooldownRegistration cooldown = world.Animal.AnimalMissionCooldowns[(int)_mission.ID];
        // Resyncs the button whenever the registry holds a non-delayed cooldown whose start time
        // differs from the one the button shows.
        if (!cooldown.Delayed && _startTime != cooldown.StartTime)
        {
            SetOnCoolDown(cooldown);
        }
    }


    public void OnDestroy()
    {
        // A non-null tooltip parent means the panel may have been reparented in UpdateUi and would
        // no longer be destroyed with this button.
        if (_toolTipParent != null)
        {
            Destroy(DetailPanel);
        }
    }


    private void AddTextLineToString(ref string tooltip, int count, string addtext, bool showCount)
    {
        // A newline goes only between lines: appending A, then B with showCount and count 3, gives
        // A, a newline, then 3 B.
        if (!string.IsNullOrEmpty(tooltip))
        {
            tooltip += "\n";
        }

        tooltip += (showCount ? count + " " : "") + addtext;
    }


    private void AddTextLineWithBuildingToString(ref string tooltip, int count, string addtext, string building, bool showCount)
    {
        // Fills the Building parameter and fixes RTL before appending, which is why callers fetch
        // their translations with FixForRtl set to false.
        LocalizationManager.ApplyLocalizationParams(ref addtext, "Building", building);
        addtext = LocalizationManager.FixRTL_IfNeeded(addtext);

        if (!string.IsNullOrEmpty(tooltip))
        {
            tooltip += "\n";
        }

        tooltip += (showCount ? count + " " : "") + addtext;
    }


}
