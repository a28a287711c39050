
/*
 * Builds and runs a glossary pop-up that lists three kinds of item: authored glossary entries,
 * resources and buildings, each with its own detail panel. FillGlossary creates one list item per
 * setting under EntryHolder, then reorders the children with SetAsLastSibling so each category
 * header is followed by its sorted items; it runs on Init and again when UpdateUi sees the
 * language code change. While the pop-up is shown, UpdateUi polls every item's button each frame
 * and routes a press to DisplayEntry, DisplayResource or DisplayBuilding. Each Display method
 * turns on one panel, turns off the other two, fills it and calls SelectEntry, which keeps the
 * last selected item toggled on and stores it in _selectedEntry so Show can restore it.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.GridEntities;
using Assets.Scripts.HelperStructs;
using MSLib.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Text;
using Assets.Scripts.Gameplay.Plants;
using Assets.Scripts.Settings;

[Serializable]
public class GlossaryDisplay : PopUpComponent
{
    [SerializeField] public ScrollRect EntriesScrollRect;

    [SerializeField] public ExposedButton CloseButton;

    [SerializeField] public GameObject GlossaryContainer;

    [SerializeField] public Transform EntryHolder;
    /// <summary>
    /// CategoryPrefab is used for every header. EntryPrefab serves both glossary entries and
    /// buildings, and IconEntryPrefab is used only for resources.
    /// </summary>
    [SerializeField] public GlossaryEntryUi CategoryPrefab;
    [SerializeField] public GlossaryEntryUi EntryPrefab;
    [SerializeField] public GlossaryEntryUi IconEntryPrefab;

    // entry
    [SerializeField] public GameObject EntryParent;
    [SerializeField] public TMPro.TextMeshProUGUI TitleLabel;
    [SerializeField] public TMPro.TextMeshProUGUI DescriptionLabel;
    [SerializeField] public Image Image;

    // resource
    [SerializeField] public GameObject ResourceParent;
    [SerializeField] public TMPro.TextMeshProUGUI ResourceTitleLabel;
    [SerializeField] public TMPro.TextMeshProUGUI ResourceDescriptionLabel;
    [SerializeField] public TMPro.TextMeshProUGUI ResourceDetailsLabel;
    [SerializeField] public Image ResourceImage;

    // building
    [SerializeField] public GameObject BuildingParent;
    [SerializeField] public TMPro.TextMeshProUGUI BuildingTitleLabel;
    [SerializeField] public TMPro.TextMeshProUGUI BuildingDescriptionLabel;
    [SerializeField] public TMPro.TextMeshProUGUI BuildingDetailsLabel;
    [SerializeField] public Image BuildingImage;
    [SerializeField] public ResourceGrid BuildingConstructionCostGrid;

    /// <summary>
    /// Glossary categories that get a header, in display order. An entry whose category is not
    /// listed gets no header and stays above the first header, in settings order, because it is
    /// never moved.
    /// </summary>
    public GlossaryCategoryType[] CategoryOrder;
    /// <summary>
    /// Shown at the end of every FillGlossary, so each rebuild resets the detail panel to this
    /// entry and makes it the selected item.
    /// </summary>
    public GlossaryEntry StartEntry;

    /// <summary>
    /// Parallel to Game.Settings.GlossaryEntries: item i is built from entry i. DisplayEntry
    /// indexes this array with entry.ID, so each entry's ID must equal its position in that array.
    /// </summary>
    GlossaryEntryUi[] _entries;
    /// <summary>
    /// Parallel to Game.Settings.Resources in its unsorted order. UpdateUi and DisplayResource
    /// index both arrays by resource ID, so IDs must match positions.
    /// </summary>
    GlossaryEntryUi[] _resourceEntries;
    /// <summary>
    /// Parallel to the filtered buildings array built in FillGlossary, not to OccupantSettings.
    /// Each item's Id is instead used to index OccupantSettings directly.
    /// </summary>
    GlossaryEntryUi[] _buildingEntries;
    GlossaryEntryUi _selectedEntry;
    /// <summary>
    /// Language code the list was last built for. UpdateUi compares it with the current code to
    /// decide whether to rebuild.
    /// </summary>
    string _currentLanguage;
    
    public override void Init(World world)
    {
        InitPopUp(Game.Settings.GameActionSettings.OpenGlossaryAction, PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther);
        
        base.Init(world);
        // FillGlossary runs last and selects StartEntry, which gives the first Show a selected
        // item to restore and scroll to.
        FillGlossary(world);
    }

    public void FillGlossary(World world)
    {
        // Storing the code before building ties the labels created below to this language.
        _currentLanguage = I2.Loc.LocalizationManager.CurrentLanguageCode;
        // Iterating a Transform yields its direct children. Destroy is deferred until the end of
        // the frame, so the old children are still present while the new items are appended after
        // them.
        foreach (Transform go in EntryHolder)
            GameObject.Destroy(go.gameObject);

        var entries = Game.Settings.GlossaryEntries; 
        _entries = new GlossaryEntryUi[entries.Length];
        // Items start in settings order. The loops below only move children to the end, so the
        // final order comes purely from the sequence of SetAsLastSibling calls.
        for(int i = 0; i < entries.Length; i++)
        {
            var ui = Instantiate(EntryPrefab, EntryHolder);
            ui.Init(entries[i]);
            _entries[i] = ui;
        }

        for(int i = 0; i < CategoryOrder.Length; i++)
        {
            var category = CategoryOrder[i];
            var catEntry = Instantiate(CategoryPrefab, EntryHolder);
            catEntry.Init(category.ToLocalizedString());
            // Appending the header and then moving each of its items to the end places those items
            // directly below it. With CategoryOrder [A, B], the children end as header A, A's
            // items, header B, B's items.
            catEntry.transform.SetAsLastSibling();

            var tmp = new List<GlossaryEntryUi>();
            for(int e = 0; e < entries.Length; e++)
                if (entries[e].Category == category)
                    tmp.Add(_entries[e]);

            // Array.IndexOf maps each item back to its position in _entries, which is also its
            // settings index, so the sort key is that entry's OrderInCategory. OrderBy is stable,
            // so equal keys keep settings order.
            tmp = tmp.OrderBy(s => entries[Array.IndexOf(_entries, s)].OrderInCategory).ToList();
            foreach (var uie in tmp)
                uie.transform.SetAsLastSibling();
        }

        #region -- Resources --
        var resources = Game.Settings.Resources;

        _resourceEntries = new GlossaryEntryUi[resources.Length];
        for (int i = 0; i < resources.Length; i++)
        {
            var ui = Instantiate(IconEntryPrefab, EntryHolder);
            ui.Init(resources[i]);
            _resourceEntries[i] = ui;

            // A resource that nothing produces, gathers, mines or rewards still gets an item and a
            // sorted position, but the item is deactivated.
            if (!IsAUsedResource(world, resources[i]))
                ui.gameObject.SetActive(false);
        }

        // The header is created after the resource items, so moving the sorted items to the end
        // puts them all beneath it.
        var catResEntry = Instantiate(CategoryPrefab, EntryHolder);
        catResEntry.Init(I2.Loc.LocalizationManager.GetTranslation("Resources/_Common/ResourcesTitle"));
        catResEntry.transform.SetAsLastSibling();

        // Sorted resources
        var sortedResources = resources.ToArray();
        // Sorting a copy changes only display order and leaves Resources, and therefore
        // _resourceEntries, in ID order.
        Array.Sort(sortedResources, (i, o) => i.SortOrder.CompareTo(o.SortOrder));
        for (int i = 0; i < sortedResources.Length; i++)
        {
            var resource = sortedResources[i];
            // Items are matched by ID rather than index, and a resource with no item is skipped.
            var ui = _resourceEntries.FirstOrDefault(e => e.Id == resource.ID);
            if (ui != null)
                ui.gameObject.transform.SetAsLastSibling();
        }
        #endregion

        #region -- Buildings --
        // Buildings marked HideInGlossary get no item at all. Restricted buildings do get one, and
        // UpdateUi only hides it.
        var buildings = Game.Settings.OccupantSettings.Where(o => o.Type == OccupantType.Building && !o.HideInGlossary).ToArray();

        _buildingEntries = new GlossaryEntryUi[buildings.Length];
        for (int o = 0; o < buildings.Length; o++)
        {
            var ui = Instantiate(EntryPrefab, EntryHolder);
            ui.Init(buildings[o]);
            _buildingEntries[o] = ui;
            
        }

        // Category Headers
        for (int b = 1; b < 10; b++)
        {
            // Only category values 1 to 9 get headers. Buildings with any other value are never
            // moved, so they sit after the resource items and above the first building header.
            // UpdateUi hides those with category 0.
            var category = (BuildingCategory)(ushort)b;
            var catEntry = Instantiate(CategoryPrefab, EntryHolder);
            // The header text is a translated prefix joined directly to the category's localized
            // name.
            catEntry.Init(I2.Loc.LocalizationManager.GetTranslation("Glossary/_Common/BuildingCategory") + category.ToLocalizedString());
            catEntry.transform.SetAsLastSibling();

            var tmp = new List<GlossaryEntryUi>();
            for (int e = 0; e < buildings.Length; e++)
                if (buildings[e].Building.BuildCategory == category)
                    tmp.Add(_buildingEntries[e]);
            
            // Same index mapping as for glossary entries, keyed on the building's OrderInCategory.
            tmp = tmp.OrderBy(s => buildings[Array.IndexOf(_buildingEntries, s)].Building.OrderInCategory).ToList();
            foreach (var uie in tmp)
                uie.transform.SetAsLastSibling();
        }
        #endregion

        DisplayEntry(StartEntry);
    }

    public override void Show(World world, bool show)
    {
        // Base behaviour runs first. On opening, the remembered item is reselected with scrolling,
        // so the list centres on it each time.
        base.Show(world, show);
        if (show)
            SelectEntry(_selectedEntry, true);
    }

    public override void UpdateUi(World world)
    {
        // Nothing is polled while hidden, so a language change is picked up on the first update
        // after the pop-up is shown again.
        if (!IsShown()) return;
        
        // A rebuild recreates every item and resets the detail panel to StartEntry.
        if (_currentLanguage != I2.Loc.LocalizationManager.CurrentLanguageCode)
        {
            _currentLanguage = I2.Loc.LocalizationManager.CurrentLanguageCode;
            FillGlossary(world);
        }

        base.UpdateUi(world);
        // IsShown was true at the top, so a false value here means the pop-up was closed by the
        // calls above. Show(false) then runs the same hide path as the close button.
        if (CloseButton.Pressed() || !IsShown())
        {
            Show(world, false);
            return;
        }

        // Presses are handled in list order. If several items report a press in one frame, the
        // last Display call overwrites the panel and the selection.
        for (int i = 0; i < _entries.Length; i++)
        {
            var ui = _entries[i];
            if (ui.Button.Pressed())
            {
                var entriesSettings = Game.Settings.GlossaryEntries;
                // ui.Id indexes GlossaryEntries directly, matching how items were created.
                DisplayEntry(entriesSettings[ui.Id]);
            }
        }

        //------------------- RESOURCES
        for (int i = 0; i < _resourceEntries.Length; i++)
        {
            var ui = _resourceEntries[i];
            if (ui.Button.Pressed())
            {
                var entriesSettings = Game.Settings.Resources;
                DisplayResource(world, entriesSettings[ui.Id]);
            }
        }

        //------------------- BUILDINGS
        for (int i = 0; i < _buildingEntries.Length; i++)
        {
            var ui = _buildingEntries[i];
            // Id indexes OccupantSettings, not the filtered buildings array.
            var occ = Game.Settings.OccupantSettings[ui.Id];

            // Category 0 is always restricted. Otherwise && short-circuits, so
            // IsResearchRestricted runs only when GetOccupantResearchSetting found a research
            // setting; a building with none stays visible.
            bool restricted = ((ushort)occ.Building.BuildCategory == 0 || (world.Research.GetOccupantResearchSetting(occ, out var research) && world.Research.IsResearchRestricted(research)));

            if (restricted)
            {
                // Visibility is re-evaluated every frame, so an item appears as soon as its
                // research stops being restricted. SetActive is called only when the state
                // actually changes.
                if (ui.gameObject.activeInHierarchy)
                    ui.gameObject.SetActive(false);
            }
            else
            {
                if (!ui.gameObject.activeInHierarchy)
                    ui.gameObject.SetActive(true);
            }

            if (ui.Button.Pressed())
            {
                var buildingSettings = Game.Settings.OccupantSettings;
                DisplayBuilding(world, buildingSettings[ui.Id]);
            }
        }
    }

    public void SelectEntry(GlossaryEntryUi entry, bool scroll)
    {
        // The previous item is switched off before the new one is switched on. Passing the current
        // item again toggles it off and back on. entry must not be null.
        if(_selectedEntry != null)
            _selectedEntry.Button.Toggle(false);

        _selectedEntry = entry;
        _selectedEntry.Button.Toggle(true);

        if(scroll)
            EntriesScrollRect.ScrollToCenter(_selectedEntry.gameObject.GetComponent<RectTransform>());
    }

    public void DisplayEntry(string entryName, bool scrollToEntry = false)
    {
        var world = Game.Data.World;
        // The pop-up opens before the lookup. An unknown name therefore opens it showing whatever
        // was displayed last.
        Show(world, true);

        // The lookup compares the settings asset's name, not its ID or localized title.
        var entrySetting = Game.Settings.GlossaryEntries.FirstOrDefault(e => e.name == entryName);
        if(entrySetting != null)
            DisplayEntry(entrySetting, scrollToEntry);
    }

    public void DisplayEntry(GlossaryEntry entry, bool scrollToEntry = false)
    {
        // Only the entry panel stays active; the resource and building panels are hidden.
        EntryParent.SetActive(true);
        ResourceParent.SetActive(false);
        BuildingParent.SetActive(false);

        HelperMethods.SetLocalizedString(TitleLabel, entry.Title.ToString());
        HelperMethods.SetLocalizedString(DescriptionLabel, entry.Description.ToString());
        Image.sprite = entry.Image;

        // entry.ID is used as the index into _entries.
        SelectEntry(_entries[entry.ID], scrollToEntry);
    }

    /// <summary>
    /// A resource counts as used when a plant collects it, or when a building with a non-zero
    /// category produces it as a resource product, gathers it or mines it. It also counts when a
    /// scavenging mission rewards it.
    /// </summary>
    private bool IsAUsedResource(World world, ResourceSetting resource)
    {
        bool occupantUses = Game.Settings.OccupantSettings.Any(o =>
        {
            if (o.Type == OccupantType.Plant)
            {
                // Collectable.Resources is checked for null before Any is called on it.
                if (o.Plant.HasFunction(PlantFunction.Collectable) && o.Plant.Collectable.Resources != null && o.Plant.Collectable.Resources.Any(r => r.Resource.ID == resource.ID))
                    return true;

            }
            else if (o.Type == OccupantType.Building && o.Building.BuildCategory != 0)
            {
                // A product counts only when its type has the Resource flag. If this test fails,
                // the chain still falls through to the gathering and mining checks.
                if (o.Building.HasFunction(BuildingFunction.Production) && o.Building.Production.Products.Any(r => r.Type.HasFlag(BuildingProductionSettings.ProductionType.Resource) && r.Product.ID == resource.ID))
                    return true;
                else if (o.Building.HasFunction(BuildingFunction.Gathering) && o.Building.Gathering.GatherResources.Any(r => r.Resource.ID == resource.ID))
                    return true;
                else if (o.Building.HasFunction(BuildingFunction.Mining) && o.Building.Mining.MiningOccupant.Plant.Mining.MiningResource.ID == resource.ID)
                    return true;
            }

            return false;
        });

        bool scavengingUsed = Game.Settings.ScavengingMissions.Any(m => m.Outcome.ReceiveResources.Resources.Any(r => r.Resource.ID == resource.ID));
        return occupantUses || scavengingUsed;
    }

    public void DisplayResource(World world, ResourceSetting resource, bool scrollToEntry = false)
    {
        EntryParent.SetActive(false);
        ResourceParent.SetActive(true);
        BuildingParent.SetActive(false);

        HelperMethods.SetLocalizedString(ResourceTitleLabel, resource.Name.ToString());
        HelperMethods.SetLocalizedString(ResourceDescriptionLabel, resource.ToolTip.ToString());
        ResourceImage.sprite = resource.Image.Sprite;

        // The details text starts with a blank line and an always-present obtained-from header,
        // even when no source is found.
        var builder = new StringBuilder();
        var occupants = Game.Settings.OccupantSettings;
        builder.AppendLine();
        builder.AppendLine(I2.Loc.LocalizationManager.GetTranslation("Glossary/Resource/ObtainedFrom", false));
        builder.AppendLine(" -------------- ");
        // Uses the same criteria as IsAUsedResource, but keeps the matching occupants so they can
        // be listed.
        var collectibles = occupants.Where(o =>
        {
            if (o.Type == OccupantType.Plant)
            {
                if (o.Plant.HasFunction(PlantFunction.Collectable) && o.Plant.Collectable.Resources != null && o.Plant.Collectable.Resources.Any(r => r.Resource.ID == resource.ID))
                    return true;

            }
            else if (o.Type == OccupantType.Building && o.Building.BuildCategory != 0)
            {
                if (o.Building.HasFunction(BuildingFunction.Production) && o.Building.Production.Products.Any(r => r.Type.HasFlag(BuildingProductionSettings.ProductionType.Resource) && r.Product.ID == resource.ID))
                    return true;
                else if (o.Building.HasFunction(BuildingFunction.Gathering) && o.Building.Gathering.GatherResources.Any(r => r.Resource.ID == resource.ID))
                    return true;
                else if (o.Building.HasFunction(BuildingFunction.Mining) && o.Building.Mining.MiningOccupant.Plant.Mining.MiningResource.ID == resource.ID)
                    return true;
            }

            return false;
        }).ToArray();

        var scavenging = Game.Settings.ScavengingMissions.Any(m => m.Outcome.ReceiveResources.Resources.Any(r => r.Resource.ID == resource.ID));

        foreach (var occ in collectibles)
        {
            bool isBuilding = occ.Type == OccupantType.Building;
            // Buildings become glossary links; plants appear as plain names.
            builder.AppendLine(isBuilding ? UISystem.CreateGlossaryOccupantLink(occ) : occ.Name.ToStringNoRTL());
        }

        if (scavenging)
            builder.AppendLine(I2.Loc.LocalizationManager.GetTermTranslation("Enums/WorkType/Scavenging", false));

        builder.AppendLine();

        // Usage
        var usedBy = occupants.Where(o =>
        {
            // A building uses the resource as a production ingredient, as a required plantation
            // seed, or as worker recharge. For recharge, && binds tighter than ||, so either a
            // matching Resource or a ResourceGroup containing the resource qualifies.
            if (o.Type == OccupantType.Building && o.Building.BuildCategory != 0)
            {
                if (o.Building.HasFunction(BuildingFunction.Production) && o.Building.Production.Products.Any(r => r.Ingredients.Any(i => i.Resource.ID == resource.ID)))
                    return true;
                else if (o.Building.HasFunction(BuildingFunction.Plantation) && o.Building.Plantation.PlantSettings.Any(ps => ps.RequireSeedResource && ps.Seed.Resource.ID == resource.ID))
                    return true;
                else if (o.Building.WorkerRecharge.UseRecharge && (o.Building.WorkerRecharge.Resource != null && o.Building.WorkerRecharge.Resource.ID == resource.ID || o.Building.WorkerRecharge.ResourceGroup != null && resource.IsInGroup(o.Building.WorkerRecharge.ResourceGroup.ID)))
                    return true;
            }

            return false;
        }).ToArray();

        // The used-by section, header included, appears only when at least one user exists.
        if (usedBy.Length > 0)
        {
            builder.AppendLine(I2.Loc.LocalizationManager.GetTranslation("Glossary/Resource/UsedBy", false));
            builder.AppendLine(" -------------- ");
            foreach (var occ in usedBy)
            {
                bool isBuilding = occ.Type == OccupantType.Building;
                builder.AppendLine(isBuilding ? UISystem.CreateGlossaryOccupantLink(occ) : occ.Name.ToStringNoRTL());
            }

            builder.AppendLine();
        }

        var details = builder.ToString();
        // Names were appended with ToStringNoRTL, and the assembled text goes through
        // FixRTL_IfNeeded once here.
        details = I2.Loc.LocalizationManager.FixRTL_IfNeeded(details);

        HelperMethods.SetLocalizedString(ResourceDetailsLabel, details);

        var ui = _resourceEntries.FirstOrDefault(r => r.Id == resource.ID);
        // The search only confirms an item exists. The item selected is then taken by index,
        // relying on ID matching position.
        if (ui != null)
            SelectEntry(_resourceEntries[resource.ID], scrollToEntry);
    }

    public void DisplayBuilding(World world, OccupantSettings occupant, bool scrollToEntry = false)
    {
        var building = occupant.Building;

        EntryParent.SetActive(false);
        ResourceParent.SetActive(false);
        BuildingParent.SetActive(true);

        HelperMethods.SetLocalizedString(BuildingTitleLabel, occupant.Name.ToString());
        HelperMethods.SetLocalizedString(BuildingDescriptionLabel, occupant.Description.ToString());
        BuildingImage.sprite = occupant.Icon;
        // Fills the cost grid from the building's construction cost.
        BuildingConstructionCostGrid.InitFromCost(world, occupant.Building.ConstructionCost);

        var builder = new StringBuilder();
        if (building.HasFunction(BuildingFunction.Production))
        {
            // The section header appears only when at least one product has the Resource flag.
            // Products without the flag are skipped inside the loop.
            if (building.Production.Products.Any(p => p.Type.HasFlag(BuildingProductionSettings.ProductionType.Resource)))
            {
                builder.AppendLine();
                builder.AppendLine(I2.Loc.LocalizationManager.GetTranslation("Glossary/Building/Produces", false));
                builder.AppendLine(" -------------- ");
                foreach (var prod in building.Production.Products)
                {
                    if (prod.Type.HasFlag(BuildingProductionSettings.ProductionType.Resource))
                    {
                        var product = UISystem.CreateGlossaryResourceLink(prod.Product);
                        var ingredients = new List<string>();
                        foreach (var ing in prod.Ingredients)
                            ingredients.Add(UISystem.CreateGlossaryResourceLink(ing.Resource));

                        // Ingredients are joined by " & ", followed by an arrow and the product.
                        // For example, ingredients Wood and Stone with product Plank give "Wood &
                        // Stone → Plank". In right-to-left languages the arrow points left. With
                        // no ingredients, only the product is shown.
                        for (int i = 0; i < ingredients.Count; i++)
                        {
                            if (i > 0)
                                builder.Append(" & ");
                            builder.Append(ingredients[i]);
                        }

                        if (ingredients.Count > 0)
                        {
                            if (I2.Loc.LocalizationManager.IsRight2Left)
                                builder.Append(" ← ");
                            else
                                builder.Append(" → ");
                        }
                        builder.Append(product);
                        builder.AppendLine();
                    }
                }
            }
        }

        if (building.HasFunction(BuildingFunction.Gathering))
        {
            builder.AppendLine();
            builder.AppendLine(I2.Loc.LocalizationManager.GetTranslation("Glossary/Building/Gathering", false));
            builder.AppendLine(" -------------- ");
            foreach (var prod in building.Gathering.GatherResources)
                builder.AppendLine(UISystem.CreateGlossaryResourceLink(prod.Resource));
            builder.AppendLine();
        }

        if (building.HasFunction(BuildingFunction.Mining))
        {
            builder.AppendLine();
            builder.AppendLine(I2.Loc.LocalizationManager.GetTranslation("Glossary/Building/Mining", false));
            builder.AppendLine(" -------------- ");
            // The mined resource is listed only when the mining occupant is a plant with the
            // MiningSpot function; otherwise the section shows just its header.
            if (building.Mining.MiningOccupant.Type == OccupantType.Plant && building.Mining.MiningOccupant.Plant.HasFunction(PlantFunction.MiningSpot))
                builder.AppendLine(UISystem.CreateGlossaryResourceLink(building.Mining.MiningOccupant.Plant.Mining.MiningResource));
            builder.AppendLine();
        }

        // Plantations are listed only when the building also has the Collection function.
        if (building.HasFunction(BuildingFunction.Plantation) && building.HasFunction(BuildingFunction.Collection))
        {
            builder.AppendLine();
            builder.AppendLine(I2.Loc.LocalizationManager.GetTranslation("Glossary/Building/Plantation", false));
            builder.AppendLine(" -------------- ");
            foreach (var prod in building.Plantation.PlantSettings)
            {
                // Seeded plants show seed, arrow and plant; unseeded plants show just the plant
                // name.
                if (prod.RequireSeedResource)
                {
                    builder.Append(UISystem.CreateGlossaryResourceLink(prod.Seed.Resource));
                    if (I2.Loc.LocalizationManager.IsRight2Left)
                        builder.Append(" ← ");
                    else
                        builder.Append(" → ");
                    builder.Append(prod.Occupant.Name.ToStringNoRTL());
                    builder.AppendLine();
                }
                else
                {
                    builder.Append(prod.Occupant.Name.ToStringNoRTL());
                    builder.AppendLine();
                }
            }

            builder.AppendLine();
        }

        if (building.WorkerRecharge.UseRecharge)
        {
            builder.AppendLine();
            builder.AppendLine(I2.Loc.LocalizationManager.GetTranslation("Glossary/Building/WorkResource", false));
            builder.AppendLine(" -------------- ");
            var resource = building.WorkerRecharge.Resource;
            var group = building.WorkerRecharge.ResourceGroup;
            // Type chooses between one resource and every resource in the group. A null Resource
            // or group leaves the section with only its header.
            if (building.WorkerRecharge.Type == ResourceType.Resource && resource != null)
                builder.AppendLine(UISystem.CreateGlossaryResourceLink(resource));
            else if (building.WorkerRecharge.Type == ResourceType.ResourceGroup && group != null)
            {
                var groupResources = Game.Settings.Resources.Where(r => r.IsInGroup(group.ID)).ToArray();
                foreach(var gr in groupResources)
                    builder.AppendLine(UISystem.CreateGlossaryResourceLink(gr));
            }
        }

        if (building.HasFunction(BuildingFunction.Storage))
        {
            builder.AppendLine();
            builder.AppendLine(I2.Loc.LocalizationManager.GetTranslation("Glossary/Building/Storage", false));
            builder.AppendLine(" -------------- ");
            for (int i = 0; i < building.Storage.Resources.Length; i++)
            {
                var res = building.Storage.Resources[i];
                builder.Append(UISystem.CreateGlossaryResourceLink(res));
                // With a single resource no line break is added inside the loop, and the
                // AppendLine after the loop ends the line. With several resources each gets its
                // own line, and that AppendLine adds a blank line.
                if (building.Storage.Resources.Length > 1)
                    builder.AppendLine();
            }

            builder.AppendLine();
        }

        if (building.Tool.UseTool)
        {
            builder.AppendLine();
            builder.AppendLine(I2.Loc.LocalizationManager.GetTranslation("Glossary/Building/Tool", false));
            builder.AppendLine(" -------------- ");
            builder.Append(UISystem.CreateGlossaryResourceLink(building.Tool.Tool));
            builder.AppendLine();
        }

        builder.AppendLine();

        var details = builder.ToString();
        details = I2.Loc.LocalizationManager.FixRTL_IfNeeded(details);

        // An empty result is replaced by a single space rather than being passed as empty text.
        if (String.IsNullOrEmpty(details))
        {
            HelperMethods.SetLocalizedString(BuildingDetailsLabel, " ");
        }
        else
            HelperMethods.SetLocalizedString(BuildingDetailsLabel, details);

        // Buildings are matched by searching for the Id, because _buildingEntries is not indexed
        // by occupant ID.
        var ui = _buildingEntries.FirstOrDefault(r => r.Id == occupant.ID);
        if (ui != null)
            SelectEntry(ui, scrollToEntry);
    }
}
