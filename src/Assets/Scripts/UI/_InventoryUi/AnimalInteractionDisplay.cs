/*
 * Builds one hidden category button per EAnimalInteractionCategory value, shows each only while
 * the world has a matching building, and keeps one category selected, picking the first shown one
 * when none is. Selecting a category destroys the current buttons. It then creates horn command
 * buttons from the game settings, or one mission button per mission of each distinct building kind
 * in that category. Every frame in animal camera mode the buttons update their data and UI, and
 * mission buttons also get the resources each building of their kind holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

// The animal view's interaction bar: one category per horn tower or mission building kind, and the horn command
// or animal mission buttons of the selected category.
public class AnimalInteractionDisplay : UIComponent
{
    public Transform CategoryParent;
    public ExposedButton CategoryButtonPrefab;
    public Transform ButtonParent;
    public Transform TooltipParent;
    public HornCommandButton HornCommandButtonPrefab;
    public AnimalMissionButton AnimalMissionButtonPrefab;

    private readonly Dictionary<EAnimalInteractionCategory, ExposedButton> _categoryButtons = new Dictionary<EAnimalInteractionCategory, ExposedButton>();
    private readonly List<HornCommandButton> _hornButtons = new List<HornCommandButton>();
    /// <summary>
    /// Each mission button keeps the building kind and mission it was made for, so their resource
    /// figures can be gathered each frame.
    /// </summary>
    private readonly List<(AnimalMissionButton Button, OccupantSettings Settings, AnimalMission Mission)> _missionButtons =
        new List<(AnimalMissionButton, OccupantSettings, AnimalMission)>();
    private EAnimalInteractionCategory? _selectedCategory;

    public override void Init(World world)
    {
        // Removes buttons from an earlier Init, so calling it again does not leave duplicates.
        foreach (Transform child in CategoryParent)
        {
            Destroy(child.gameObject);
        }
        _categoryButtons.Clear();

        foreach (EAnimalInteractionCategory category in Enum.GetValues(typeof(EAnimalInteractionCategory)))
        {
            var button = Instantiate(CategoryButtonPrefab, CategoryParent);
            button.gameObject.name = category.ToString();
            var label = button.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null)
            {
                label.SetLocalizedString(category.ToLocalizedString());
            }
            // Stays hidden until UpdateUi finds a building for the category.
            button.gameObject.SetActive(false);
            _categoryButtons[category] = button;
        }

        ClearButtons();
        _selectedCategory = null;
    }

    public void SelectCategory(World world, EAnimalInteractionCategory category)
    {
        _selectedCategory = category;
        ClearButtons();

        if (category == EAnimalInteractionCategory.HornTower)
        {
            foreach (var command in Game.Settings.HornCommands)
            {
                var button = Instantiate(HornCommandButtonPrefab, ButtonParent);
                button.gameObject.name = command.name;
                // The callback lets one command put every horn command button on the same
                // cooldown.
                button.Init(world, command, SetHornCommandsOnCooldown);
                _hornButtons.Add(button);
            }
        }
        else
        {
            // Kinds are made distinct, so several buildings of one kind give one set of mission
            // buttons, not one set per building.
            foreach (var settings in GetBuildings(world, category).Select(b => b.Settings).Distinct())
            {
                foreach (var mission in settings.Building.Mission.Missions)
                {
                    var button = Instantiate(AnimalMissionButtonPrefab, ButtonParent);
                    button.gameObject.name = mission.name;
                    button.Init(world, TooltipParent, settings, mission, FieldOccupantID.None);
                    _missionButtons.Add((button, settings, mission));
                }
            }
        }

        foreach (var pair in _categoryButtons)
        {
            // Marks the chosen category's button and unmarks the others.
            pair.Value.Toggle(pair.Key == category);
        }
    }

    public override void UpdateUi(World world)
    {
        // Outside animal camera mode nothing updates, including category selection and buttons.
        if (world.CameraMovement.CameraMode != CameraMode.Animal)
        {
            return;
        }

        foreach (var pair in _categoryButtons)
        {
            // Availability is checked every frame, so a category appears and disappears as its
            // buildings are built or removed.
            var available = GetBuildings(world, pair.Key).Count > 0;
            pair.Value.gameObject.SetActive(available);
            if (available && pair.Value.Pressed())
            {
                SelectCategory(world, pair.Key);
            }
        }

        // The selected category has lost its last building, so its buttons are dropped.
        if (_selectedCategory.HasValue && !_categoryButtons[_selectedCategory.Value].gameObject.activeSelf)
        {
            _selectedCategory = null;
            ClearButtons();
        }

        if (!_selectedCategory.HasValue)
        {
            // FirstOrDefault gives a default pair with a null button when no category is shown,
            // which the check below catches.
            var first = _categoryButtons.FirstOrDefault(p => p.Value.gameObject.activeSelf);
            if (first.Value != null)
            {
                SelectCategory(world, first.Key);
            }
        }

        foreach (var button in _hornButtons)
        {
            button.UpdateData(world);
            button.UpdateUi(world);
        }

        foreach (var (button, settings, mission) in _missionButtons)
        {
            button.UpdateData(world);
            button.UpdateUi(world, GetAggregators(world, settings, mission));
        }
    }

    private void SetHornCommandsOnCooldown(World world, float cooldown)
    {
        foreach (var button in _hornButtons)
        {
            // Every button gets the current world time as its start and is not delayed, so all of
            // them start draining together.
            button.SetOnCoolDown(world.Time.Time, cooldown, false);
        }
    }

    private static List<FieldOccupant> GetBuildings(World world, EAnimalInteractionCategory category)
    {
        var function = category == EAnimalInteractionCategory.HornTower ? BuildingFunction.HornTower : BuildingFunction.AnimalMissionGiver;
        // The building's mission category must also match, so a horn tower only counts for the
        // HornTower category.
        return FieldOccupantSystem.GetBuildings(world, o => o.Settings.Type == OccupantType.Building
            && o.HasFunction(function)
            && o.Settings.Building.Mission.Category == category);
    }

    private static unsafe ResourceAggregator[] GetAggregators(World world, OccupantSettings settings, AnimalMission mission)
    {
        var buildings = FieldOccupantSystem.GetBuildings(world, o => o.Settings == settings);
        // One aggregator per building of this kind. For example, two buildings and a mission
        // costing two resources give two aggregators with two entries each.
        var aggregators = new ResourceAggregator[buildings.Count];
        for (int i = 0; i < buildings.Count; i++)
        {
            var aggregator = new ResourceAggregator { OccupantId = buildings[i].ID };
            foreach (var cost in mission.RequiredResources)
            {
                var id = cost.Resource.ResourceID;
                // The amount comes from the resource slot at that building's position.
                aggregator.Resources.Add((id, world.ResourceSlot(id, buildings[i].Position)->Amount));
            }
            aggregators[i] = aggregator;
        }
        return aggregators;
    }

    private void ClearButtons()
    {
        foreach (var button in _hornButtons)
        {
            Destroy(button.gameObject);
        }
        _hornButtons.Clear();

        foreach (var entry in _missionButtons)
        {
            Destroy(entry.Button.gameObject);
        }
        _missionButtons.Clear();
    }
}
