/*
 * Map tools are state objects keyed by InteractionMode. InteractionStateManager builds them once
 * in Init and routes ChangeInteractionMode through the old state's StateLeave and the new state's
 * StateEnter. It forwards filter and negation calls only when the current state is an
 * OccupantState. OccupantState picks a single-occupant or drag-rectangle path from whether
 * StartSelection equals EndSelection, and outlines occupants that pass its tool conditions and the
 * player's OR/AND filters. The other states place buildings or roads, paint a building's plot, set
 * priorities, select entities, or do nothing for UI. Most shared state lives on world.Input:
 * selection corners, hover and selected entities, NegationActive and the selected priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.HelperStructs;
using Assets.Scripts.Settings;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Systems.InteractionStates
{
    /// <summary>
    /// Holds one state per mode. _current holds the enum's default value until
    /// ChangeInteractionMode runs, and every lookup by _current throws KeyNotFoundException if that
    /// mode was never registered.
    /// </summary>
    public class InteractionStateManager
    {
        /// <summary>
        /// Filled by Init with Add, which throws on a repeated key, so Init can run only once per
        /// manager.
        /// </summary>
        private readonly Dictionary<InteractionMode, InteractionState> _states = new Dictionary<InteractionMode, InteractionState>();

        private InteractionMode _current;

        /// <summary>
        /// Builds four ring-menu action sets from InteractionModeSettings. The harvest, priority
        /// and deconstruction states each get their own set, and the other seven modes share one
        /// GeneralActions instance.
        /// </summary>
        public void Init(World world)
        {
            InteractionModeSettings settings = Game.Settings.InteractionModeSettings;
            GeneralActions generalActions = new GeneralActions(settings.GeneralRingMenu);
            HarvestFilterActions harvestFilterActions = new HarvestFilterActions(settings.HarvestRingMenu);
            PriorityFilterActions priorityFilterActions = new PriorityFilterActions(settings.PriorityRingMenu);
            DeconstructionFilterActions deconstructionFilterActions = new DeconstructionFilterActions(settings.DeconstructionRingMenu);
            _states.Add(InteractionMode.Standard, new StandardState(generalActions));
            _states.Add(InteractionMode.CollectionTool, new HarvestState(harvestFilterActions));
            _states.Add(InteractionMode.Priority, new PriorityState(priorityFilterActions));
            _states.Add(InteractionMode.DestructionTool, new DeconstructionState(deconstructionFilterActions));
            _states.Add(InteractionMode.PlacePlot, new PlotState(generalActions));
            _states.Add(InteractionMode.PlaceBuilding, new PlaceBuildingState(generalActions));
            _states.Add(InteractionMode.PlaceRoad, new PlaceRoadState(generalActions));
            _states.Add(InteractionMode.UI, new UiState(generalActions));
            _states.Add(InteractionMode.Cheat_PlaceWorker, new PlaceWorkerState(generalActions));
            _states.Add(InteractionMode.Cheat_PaintGround, new PaintGroundState(generalActions));
        }

        /// <summary>
        /// Looks up the current mode's state, so it throws before Init has run.
        /// </summary>
        internal RingmenuActions GetActionSet()
        {
            return _states[_current].RingmenuAction;
        }

        /// <summary>
        /// Only OccupantState tools react: the shared NegationActive flag is flipped first, then
        /// the new value is passed to the state. For any other state the flag stays as it is. That
        /// includes PlaceBuildingState and PlotState, so their HandleNegation is not reached from
        /// here.
        /// </summary>
        public void ToggleNegateFilter(World world)
        {
            if (_states[_current] is OccupantState state)
            {
                world.Input.NegationActive = !world.Input.NegationActive;
                state.HandleNegation(world, world.Input.NegationActive);
            }
        }

        /// <summary>
        /// Ignored unless the current state is an OccupantState; the same holds for AddOrFilter and
        /// RemoveFilter.
        /// </summary>
        public void AddAndFilter(Func<FieldOccupant, bool> filter)
        {
            if (_states[_current] is OccupantState state)
            {
                state.AddAndFilter(filter);
            }
        }

        public void AddOrFilter(Func<FieldOccupant, bool> filter)
        {
            if (_states[_current] is OccupantState state)
            {
                state.AddOrFilter(filter);
            }
        }

        internal void RemoveFilter(Func<FieldOccupant, bool> filter)
        {
            if (_states[_current] is OccupantState state)
            {
                state.RemoveFilter(filter);
            }
        }

        /// <summary>
        /// Clears both filter lists and NegationActive but does not call HandleNegation. The
        /// state's own _isNegative therefore keeps its value, and so does PriorityState's selected
        /// priority.
        /// </summary>
        public void ResetFilter(World world)
        {
            if (_states[_current] is OccupantState state)
            {
                state.ResetFilter();
                world.Input.NegationActive = false;
            }
        }

        /// <summary>
        /// Returns early while the dictionary is still empty. Otherwise the old state's StateLeave
        /// runs first, while _current still names it, and only then is _current replaced.
        /// </summary>
        public void ChangeInteractionMode(World world, InteractionMode newmode)
        {
            if (_states.Count == 0)
            {
                return;
            }
            _states[_current].StateLeave(world);

            // Assigned before the key check. An unregistered mode therefore becomes current
            // without StateEnter, world.Input.State keeps the previous mode, and later lookups by
            // _current throw.
            _current = newmode;

            // Cleared on every switch, even when the new mode equals the old one or is
            // unregistered.
            world.CameraMovement.ForcedMovingID = EntityID.None;
            if (_states.ContainsKey(newmode))
            {
                _states[newmode].StateEnter(world);
                world.Input.State = newmode;
            }
            else
            {
                Debug.LogWarning("Invalid State Switch");
            }
        }

        public InteractionState GetCurrentState()
        {
            return _states[_current];
        }

        public InteractionMode GetCurrentMode()
        {
            return _current;
        }
    }

    /// <summary>
    /// Base for tools that act on field occupants, with OR/AND filters and a negative variant.
    /// GetGeneralToolCondition decides which occupants the tool applies to at all.
    /// GetPositivToolCondition decides which of them the positive tool would change. IsWithinFilter
    /// combines both with the negation flag and the filters.
    /// </summary>
    public abstract class OccupantState : InteractionState
    {
        /// <summary>
        /// Set only through HandleNegation. It selects the negative outline colour and flips
        /// GetPositivToolCondition in IsWithinFilter.
        /// </summary>
        protected bool _isNegative;
        private readonly Color32 _outlineColor;
        private readonly Color32 _outlineColorNegative;
        /// <summary>
        /// OR filters are combined first, then each AND filter must also hold; see QueryFilter.
        /// </summary>
        protected List<Func<FieldOccupant, bool>> _orFilters;
        protected List<Func<FieldOccupant, bool>> _andFilters;

        /// <summary>
        /// Both outline colours are converted to Color32 once here, with 1f passed to
        /// ConvertColorToColor32, so OutlineOccupant only copies them.
        /// </summary>
        protected OccupantState(Interactors interactors, RingmenuActions action, Color outline, Color outlineNegativ, bool hasNegation = true) : base(interactors, action, hasNegation, true, true, true)
        {
            _outlineColor = RenderSystem.ConvertColorToColor32(outline, 1f);
            _outlineColorNegative = RenderSystem.ConvertColorToColor32(outlineNegativ, 1f);
            _orFilters = new List<Func<FieldOccupant, bool>>();
            _andFilters = new List<Func<FieldOccupant, bool>>();
        }

        /// <summary>
        /// Uses Color.white as the negative outline colour.
        /// </summary>
        protected OccupantState(Interactors interactors, RingmenuActions action, Color outline, bool hasNegation = true) : this(interactors, action, outline, Color.white, hasNegation) { }


        public override void HandleNegation(World world, bool negate)
        {
            _isNegative = negate;
        }

        /// <summary>
        /// A single click is recognised only when the selection start and end coincide and the
        /// hovered entity resolves to an occupant. A zero-size selection over empty ground still
        /// takes the multiple-object path.
        /// </summary>
        public override void Interaction(World world)
        {
            // single clicking is the hard part b/c breathing on the mouse causes interactions
            // Checking for hover and start is unfortunately neccessary
            if (world.Input.StartSelection == world.Input.EndSelection && WorldUtil.GetFieldOccupant(world, world.Input.HoverEntity, out FieldOccupant occupant))
            {
                SingleObjectInteraction(world, occupant);
            }
            else
            {
                MultipleObjectInteraction(world);
            }
        }

        protected abstract void SingleObjectInteraction(World world, FieldOccupant occupant);

        protected abstract void MultipleObjectInteraction(World world);

        /// <summary>
        /// Uses the same test as Interaction, so the hover outline matches what a click would do.
        /// The single path passes singleOccupant true, which skips the player's filters and leaves
        /// only the tool conditions to decide. The gamepad cursor is set to Hover unless it is
        /// already in Action.
        /// </summary>
        public override void MarkHoverOccupantsForSingleClick(World world)
        {
            if (world.Input.StartSelection == world.Input.EndSelection && WorldUtil.GetFieldOccupant(world, world.Input.HoverEntity, out FieldOccupant occupant))
            {
                OutlineOccupant(occupant, _isNegative, true);
                if (Game.Settings.GamepadCursorSettings.GetModState() != GamepadCursorSettings.CursorState.Action)
                {
                    Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Hover);
                }
            }
            else
            {
                MarkHoverOccupantsForDragging(world);
            }
        }

        public void ResetFilter()
        {
            _orFilters.Clear();
            _andFilters.Clear();
        }

        /// <summary>
        /// Duplicates are detected by delegate equality (same method and target), so re-adding the
        /// same delegate has no effect; AddAndFilter works the same way.
        /// </summary>
        public void AddOrFilter(Func<FieldOccupant, bool> filter)
        {
            if (!_orFilters.Contains(filter))
            {
                _orFilters.Add(filter);
            }
        }

        public void AddAndFilter(Func<FieldOccupant, bool> filter)
        {
            if (!_andFilters.Contains(filter))
            {
                _andFilters.Add(filter);
            }
        }

        /// <summary>
        /// Removes the first matching entry from each list; a filter that is absent is ignored.
        /// </summary>
        public void RemoveFilter(Func<FieldOccupant, bool> filter)
        {
            _orFilters.Remove(filter);
            _andFilters.Remove(filter);
        }

        /// <summary>
        /// Leaving the tool drops all filters and clears the shared negation flag, so the next
        /// state starts without them.
        /// </summary>
        public override void StateLeave(World world)
        {
            base.StateLeave(world);
            ResetFilter();
            world.Input.NegationActive = false;
        }

        /// <summary>
        /// Every filter is invoked, since |= and &amp;= on bool do not short-circuit. With OR
        /// filters a and b and AND filter c, the result is (a || b) &amp;&amp; c. With no OR
        /// filters it starts true, so only the AND filters decide. With no filters at all it
        /// returns true.
        /// </summary>
        private bool QueryFilter(FieldOccupant occupant)
        {
            if (GetIsFilterActive())
            {
                bool result = _orFilters.Count == 0;
                foreach (Func<FieldOccupant, bool> o in _orFilters)
                {
                    result |= o.Invoke(occupant);
                }
                foreach (Func<FieldOccupant, bool> a in _andFilters)
                {
                    result &= a.Invoke(occupant);
                }
                return result;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// this checks if at least one filter is active
        /// </summary>
        public bool GetIsFilterActive()
        {
            return _orFilters.Count > 0 || _andFilters.Count > 0;
        }

        protected abstract bool GetPositivToolCondition(FieldOccupant occupant);

        protected abstract bool GetGeneralToolCondition(FieldOccupant occupant);

        /// <summary>
        /// C# evaluates ^ before &amp;&amp;, so this reads general &amp;&amp; (negative ^
        /// positive), followed by &amp;&amp; filters when singleOccupant is false. Negative mode
        /// therefore accepts occupants whose positive condition is false. PriorityState example: in
        /// negative mode the positive condition is Priority == 0, and XOR with true gives Priority
        /// != 0.
        /// </summary>
        public bool IsWithinFilter(FieldOccupant occupant, bool negative, bool singleOccupant = false)
        {
            if (singleOccupant)
            {
                return GetGeneralToolCondition(occupant) && negative ^ GetPositivToolCondition(occupant);
            }
            else
            {
                return GetGeneralToolCondition(occupant) && negative ^ GetPositivToolCondition(occupant) && QueryFilter(occupant);
            }
        }

        /// <summary>
        /// Writes through the occupant's Hot pointer and only ever sets the outline. Occupants
        /// outside the filter are left as they were, and nothing here clears ShowOutline.
        /// </summary>
        protected unsafe void OutlineOccupant(FieldOccupant occupant, bool negative, bool singleOccupant = false)
        {
            if (IsWithinFilter(occupant, negative, singleOccupant))
            {
                occupant.Hot->ShowOutline = true;
                occupant.Hot->OutlineColor = negative ? _outlineColorNegative : _outlineColor;
            }
        }
    }

    /// <summary>
    /// Places the building held in world.Input.SelectedBuildableOccupant at the hovered cell on a
    /// click, and shows a gathering-efficiency tooltip while hovering.
    /// </summary>
    public class PlaceBuildingState : InteractionState
    {
        /// <summary>
        /// Set from HandleNegation; when true, a placement does not return to Standard mode.
        /// InteractionStateManager.ToggleNegateFilter never reaches this state, because it is not
        /// an OccupantState.
        /// </summary>
        private bool _multibuilding = false;

        public PlaceBuildingState(RingmenuActions action) : base(Interactors.Building, action, true, true, true, true) { }

        public override void HandleNegation(World world, bool negate)
        {
            _multibuilding = negate;
        }

        /// <summary>
        /// Turns off the exclusive tooltip that MarkHoverOccupantsForSingleClick may have turned
        /// on.
        /// </summary>
        public override void StateLeave(World world)
        {
            base.StateLeave(world);
            UISystem.SetExclusiveToolTip(false);
        }

        public override void Interaction(World world)
        {
            // Needs a mouse click that is neither on nor over UI.
            if (world.Input.IsUsingUI || world.Input.IsOverUI || !world.Input.MouseClick)
            {
                return;
            }

            OccupantSettings occupant = world.Input.SelectedBuildableOccupant;
            GridPosition pos = world.Input.Hover;
            // After a failed placement nothing else happens: no sound and no mode change.
            if (!FieldOccupantSystem.TryPlacingOccupant(world, occupant, pos))
            {
                return;
            }
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.BuildingPlacementSound, pos.ToWorldPosition);
            // Holding either Shift key, or having _multibuilding set, keeps the tool active for
            // another placement. Otherwise the state switches back to Standard, which runs this
            // state's StateLeave.
            if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || _multibuilding))
            {
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
            }


        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
            // darf nie was dragen
        }

        public override void MarkHoverOccupantsForSingleClick(World world)
        {
            OccupantSettings occupant = world.Input.SelectedBuildableOccupant;
            // The tooltip is set only for buildings that have a radius and the Gathering function.
            if (occupant != null && occupant.Building.HasRadius() && occupant.Building.HasFunction(BuildingFunction.Gathering))
            {
                UISystem.SetExclusiveToolTip(true);
                // The predicate limits the efficiency calculation to occupants whose settings are
                // listed in the building's AreaOccupants.
                float efficiency = WorldUtil.GetPlainGatheringEfficiencyInRadius(world, world.Input.Hover, occupant, occupant.Building.Radius, op => occupant.Building.Gathering.AreaOccupants.Contains(op.Settings));
                string tooltip = LocalizationManager.GetTermTranslation("MainScene/BuildingMenu/GatheringEfficiencyTooltip", false);
                // Efficiency is a fraction shown as a percentage: 0.756 becomes 75.6 and is
                // formatted with ##0 as "76". An efficiency of 0 gives "0", because the last digit
                // is required.
                LocalizationManager.ApplyLocalizationParams(ref tooltip, "Value", (efficiency * 100).ToString("##0"));
                tooltip = LocalizationManager.FixRTL_IfNeeded(tooltip, 0, true);

                UISystem.SetToolTip(tooltip);
            }
        }
    }

    /// <summary>
    /// Lays roads along the cells that GridPosition.CalculateRoadPositions returns between the
    /// selection start and end.
    /// </summary>
    public class PlaceRoadState : InteractionState
    {
        public PlaceRoadState(RingmenuActions action) : base(Interactors.Building, action, false, false, false, true) { }

        public override void HandleNegation(World world, bool negate)
        {
        }

        /// <summary>
        /// Unlike PlaceBuildingState, it checks only IsOverUI, not MouseClick or IsUsingUI.
        /// </summary>
        public override void Interaction(World world)
        {
            if (world.Input.IsOverUI)
            {
                return;
            }

            OccupantSettings settings = world.Input.SelectedBuildableOccupant;
            foreach (GridPosition pos in GridPosition.CalculateRoadPositions(world, world.Input.StartSelection, world.Input.EndSelection))
            {
                // True when the cell already holds a road built from the same settings. Such cells
                // are skipped; any other occupant is left to TryPlacingOccupant.
                bool placeholderRoad = WorldUtil.CheckOccupant(world, pos, (FieldOccupant occupant) => occupant.HasFunction(BuildingFunction.Road) && occupant.Settings == settings);
                if (!placeholderRoad)
                {
                    // The result is ignored, so cells where placement fails are skipped silently
                    // and the rest of the path is still placed.
                    FieldOccupantSystem.TryPlacingOccupant(world, settings, pos);
                }
            }
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
            // darf nie was dragen
        }

        public override void MarkHoverOccupantsForSingleClick(World world)
        {
        }
    }

    /// <summary>
    /// Edits the plot of the selected building. Dragging a rectangle assigns fields inside the
    /// building's radius, or releases them in negative mode.
    /// </summary>
    public class PlotState : InteractionState
    {
        private bool _isNegative;
        /// <summary>
        /// Keeps world.Input.SelectedEntity across a world reset: StateBeforeWorldReset stores it
        /// and StateAfterReset writes it back.
        /// </summary>
        private EntityID _oldSelection;

        public PlotState(RingmenuActions action) : base(Interactors.Plant, action, true, true, true, true) { }

        public override void HandleNegation(World world, bool negate)
        {
            _isNegative = negate;
        }

        public override void StateBeforeWorldReset(World world)
        {
            _oldSelection = world.Input.SelectedEntity;
        }

        public override void StateAfterReset(World world)
        {
            world.Input.SelectedEntity = _oldSelection;
        }

        public override unsafe void Interaction(World world)
        {
            if (world.Input.IsUsingUI)
            {
                return;
            }

            // Does nothing unless the selected entity is an occupant. Its position, size and
            // building radius give the circle of cells it may claim.
            if (WorldUtil.GetFieldOccupant(world, world.Input.SelectedEntity, out FieldOccupant occupant))
            {
                //computing Circle
                GridCircleIterator circle = WorldIterators.GridCircle(world, occupant.Position, occupant.Settings.Size, occupant.Settings.Building.Radius, false);

                // The circle's cells are collected into a list so the rectangle loop can test
                // membership; Contains scans the list linearly.
                List<GridPosition> soll = new List<GridPosition>();
                foreach (GridPosition pos in circle)
                {
                    soll.Add(pos);
                }

                GridRect rect = GridPosition.CalculateRect(world.Input.StartSelection, world.Input.EndSelection);

                foreach (GridPosition pos in WorldIterators.GridRect(world, rect))
                {
                    // A cell qualifies when it lies in both the circle and the rectangle. Field
                    // type matters only when the building has a customizable plot and specifies
                    // field types; then the type must be one of Building.FieldTypes.
                    if (soll.Contains(pos) && (!occupant.Settings.Building.HasCustomizablePlot || !occupant.Settings.Building.SpecifyFieldTypes || MSLib.Linq.FastLinq.Contains(occupant.Settings.Building.FieldTypes, Game.Settings.Fields[(int)world.Field(pos)->Type])))
                    {
                        // Fields with a construction site are not touched in either mode.
                        if (world.Field(pos)->ConstructionSiteID == FieldOccupantID.None)
                        {
                            // Only positive mode handles an occupant already on the cell. Each
                            // continue below also skips the PlotID write for that cell.
                            if (!_isNegative && WorldUtil.GetFieldOccupant(world, pos, out FieldOccupant otherOccupant))
                            {
                                // negativ tools arent marking full flowers for collection, working tools mark for collection
                                if (otherOccupant.Type == OccupantType.Building && world.Field(pos)->PlotID != occupant.ID)
                                {
                                    // eh muss jetzt auskommuniziert werden, das f ist von einem anderen building
                                    // selbst wenn es noch von unserem geht. Schwierig da den besten weg zu finden um es zu unterstützen dass innerhalb relativ kurzer Zeit ein flow -> gib nicht mehr ausliefern geswitched wird und dann zurück. am besten alles zwingen zum neu befüllen? also damit das auch infrage kommt der wechsel toggle bzw. gefilter wird erstmal gegen den wechsel halten. 
                                    // push gegen pull. heikel!
                                    continue;
                                }
                                // A plant not yet in this building's plot: an outside-collectible
                                // plant keeps its cell out of the plot. A collectable plant is
                                // marked for collection unless this building grows it as its
                                // current seed or lists it as a collection target. In both of
                                // those cases the cell is still claimed below, as it is for any
                                // other plant.
                                if (otherOccupant.Type == OccupantType.Plant && world.Field(pos)->PlotID != occupant.ID)
                                {
                                    if (otherOccupant.HasFunction(PlantFunction.OutsideCollectible))
                                    {
                                        continue;
                                    }
                                    if (otherOccupant.HasFunction(PlantFunction.Collectable))
                                    {
                                        bool doCollection = true;
                                        // if the plantation is already telling the staff to not take the Plant and the plantation only fits that plant, then we have to pull
                                        if (occupant.Settings.Building.HasFunction(BuildingFunction.Plantation))
                                        {
                                            // Compares only against the plant of the currently
                                            // selected seed; Plantation_SeedIndex must be a valid
                                            // index into PlantSettings.
                                            if (occupant.Settings.Building.Plantation.PlantSettings[occupant.Cold->Plantation_SeedIndex].Occupant.ID == otherOccupant.Settings.ID)
                                            {
                                                doCollection = false;
                                            }
                                        }
                                        if (occupant.Settings.Building.HasFunction(BuildingFunction.Collection) && MSLib.Linq.FastLinq.Any(occupant.Settings.Building.Collection.CollectTargets, (OccupantSettings ps) => ps.ID == otherOccupant.Settings.ID))
                                        {
                                            doCollection = false;
                                        }
                                        if (doCollection)
                                        {
                                            FieldOccupantSystem.MarkForCollection(world, otherOccupant, true);
                                        }
                                    }
                                }
                            }
                            Field* field = world.Field(pos);

                            // Positive mode overwrites any PlotID, so a free field in another
                            // building's plot moves to this one. Negative mode clears only fields
                            // that belong to this building.
                            if (!_isNegative)
                            {
                                // is Positiv, so we set the ID of the Occupant that holds the plot here, to occupant.ID 
                                field->PlotID = occupant.ID;
                            }
                            else if (field->PlotID == occupant.ID)
                            {
                                field->PlotID = FieldOccupantID.None;
                            }
                        }
                    }
                }
                //this is there to update buildings and counting dynamically. if no field is a plot, then its not a plot, as hold by LifecycleStatsSystem
                if (!_isNegative)
                {
                    // Set even when no cell was assigned, for example when every qualifying cell
                    // was skipped; negative mode does not clear it here.
                    occupant.Cold->HasPlot = true;
                }
            }
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
        }

        public override void MarkHoverOccupantsForSingleClick(World world)
        {
        }
    }

    /// <summary>
    /// Sets occupants' priority to world.Input.SelectedPriority, which is 0 in negative mode.
    /// </summary>
    public class PriorityState : OccupantState
    {
        /// <summary>
        /// Copy of SelectedPriority taken in HandleNegation and read by GetPositivToolCondition; it
        /// holds 0 until the first HandleNegation call.
        /// </summary>
        private byte _currentPriority;

        public PriorityState(RingmenuActions action) : base(InteractorHelper.Occupants(), action, Game.Settings.InteractionModeSettings.AddPriorityColor, Game.Settings.InteractionModeSettings.RemovePriorityColor) { }

        /// <summary>
        /// Counts every occupant the rectangle yields, whether or not DoInteraction changed it. The
        /// sound therefore plays whenever the rectangle holds any occupant.
        /// </summary>
        protected override void MultipleObjectInteraction(World world)
        {
            // play global sound effect
            var (start, size) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
            OccupantRectIterator p = WorldIterators.OccupantRect(world, start, size);
            int occupantInteractionCount = 0;
            foreach (FieldOccupant fieldOccupant in p)
            {
                DoInteraction(world, fieldOccupant);
                occupantInteractionCount++;
            }

            if (occupantInteractionCount > 0)
            {
                PlayPrioritySoundEffect(world);
            }
        }

        /// <summary>
        /// The sound plays even if the occupant's priority was not changed.
        /// </summary>
        protected override void SingleObjectInteraction(World world, FieldOccupant occupant)
        {
            DoInteraction(world, occupant);
            PlayPrioritySoundEffect(world);
        }


        private unsafe void DoInteraction(World world, FieldOccupant occupant)
        {
            // Only outlined occupants change, so the tool and filter conditions act through the
            // ShowOutline flag set by the MarkHover methods. An occupant that is not outlined when
            // Interaction runs is left alone.
            if (occupant.UsesPriority() && occupant.Hot->ShowOutline)
            {
                byte priority = world.Input.SelectedPriority;
                occupant.SetPriority(world, priority);
            }
        }

        private void PlayPrioritySoundEffect(World world)
        {
            var settings = Game.Settings.AudioSettings;
            // Priorities 0 to 3 each have a sound, and any other value plays nothing; every sound
            // plays at Vector3.zero.
            switch (world.Input.SelectedPriority)
            {
                case 0:
                    AudioSystem.PlaySoundEffect(settings.PriorityNoneSound, Vector3.zero);
                    break;
                case 1:
                    AudioSystem.PlaySoundEffect(settings.PriorityHighSound, Vector3.zero);
                    break;
                case 2:
                    AudioSystem.PlaySoundEffect(settings.PriorityHigherSound, Vector3.zero);
                    break;
                case 3:
                    AudioSystem.PlaySoundEffect(settings.PriorityHighestSound, Vector3.zero);
                    break;
            }
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
            var (start, size) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
            OccupantRectIterator p = WorldIterators.OccupantRect(world, start, size);

            foreach (FieldOccupant fieldOccupant in p)
            {
                // Drag outlines pass singleOccupant false, so the player's filters apply here but
                // not to the single-click outline.
                OutlineOccupant(fieldOccupant, _isNegative);
            }
        }

        public override void HandleNegation(World world, bool negate)
        {
            base.HandleNegation(world, negate);
            // Example: with PositivePriority 2, turning negation on stores 0 in SelectedPriority
            // and _currentPriority, and turning it off restores 2.
            world.Input.SelectedPriority = negate ? (byte)0 : world.Input.PositivePriority;
            _currentPriority = world.Input.SelectedPriority;
        }

        /// <summary>
        /// Combined with the XOR in IsWithinFilter, negative mode accepts Priority != 0. Positive
        /// mode accepts occupants whose priority differs from _currentPriority, so occupants
        /// already at the chosen value are not outlined.
        /// </summary>
        protected override unsafe bool GetPositivToolCondition(FieldOccupant occupant)
        {
            if (_isNegative)
            {
                return occupant.Cold->Priority == 0;
            }
            else
            {
                return occupant.Cold->Priority != _currentPriority;
            }
        }

        protected override bool GetGeneralToolCondition(FieldOccupant occupant)
        {
            return occupant.UsesPriority();
        }
    }

    /// <summary>
    /// Default selection tool: it outlines the hovered and selected occupants, and a click selects
    /// the hovered entity and plays its click sounds.
    /// </summary>
    public class StandardState : InteractionState
    {
        public StandardState(RingmenuActions action) : base(InteractorHelper.AllInteractors(), action, false, false, true, false) { }

        public override void HandleNegation(World world, bool negate)
        {
            // nothing to do here
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
            // nothing to do here
        }

        /// <summary>
        /// Both the hovered and the selected occupant are outlined; when they are the same
        /// occupant, the flag is simply set twice.
        /// </summary>
        public override unsafe void MarkHoverOccupantsForSingleClick(World world)
        {
            if (WorldUtil.GetFieldOccupant(world, world.Input.HoverEntity, out FieldOccupant occ))
            {
                occ.Hot->ShowOutline = true;
            }
            if (WorldUtil.GetFieldOccupant(world, world.Input.SelectedEntity, out FieldOccupant occ2))
            {
                occ2.Hot->ShowOutline = true;
            }
        }

        public override void Interaction(World world)
        {
            if (world.Input.MouseClick)
            {
                // Clicking the entity that is already selected changes nothing and replays no
                // sound.
                if (world.Input.HoverEntity == world.Input.SelectedEntity)
                {
                    return;
                }
                // The selection changes before the occupant check. Clicking empty ground or a
                // non-occupant entity therefore still replaces the selection and stops click
                // sounds.
                world.Input.SelectedEntity = world.Input.HoverEntity;

                AudioSystem.StopAllClickSounds();

                if (!WorldUtil.GetFieldOccupant(world, world.Input.SelectedEntity, out FieldOccupant occ))
                {
                    return;
                }

                // Every click sound whose condition holds for this occupant plays, so several can
                // play together.
                foreach (var soundEffect in occ.Settings.ClickSoundEffects)
                {
                    if (soundEffect.ConditionSetting.IsValid(occ))
                    {
                        AudioSystem.PlayClickSoundEffect(soundEffect.SoundEffect, occ.Position.ToWorldPosition);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Used while UI has focus: it has no interactors and every hook is empty.
    /// </summary>
    public class UiState : InteractionState
    {
        public UiState(RingmenuActions action) : base(Interactors.None, action) { }

        public override void HandleNegation(World world, bool negate)
        {
            // nothing to do here
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
            // nothing to do here
        }

        public override void MarkHoverOccupantsForSingleClick(World world)
        {
            // nothing to do here
        }

        public override void Interaction(World world)
        {
            // nothing to do here
        }
    }
}
