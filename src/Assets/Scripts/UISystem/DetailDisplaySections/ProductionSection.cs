/*
 * Shows and controls what a finished production building makes. Init fills the product chooser
 * with the recipes the player may see. It builds the ingredient and output boxes for the stored
 * recipe and shows the humidity speed display when that recipe uses it. UpdateUi applies a new
 * chooser selection through FieldOccupantSystem.SwitchProduction and rebuilds those parts. It then
 * refreshes progress, the stock for each ingredient at the building's position, and the heartbeat
 * and poop animations. The occupant's Production_ProductionIndex in cold data links the chooser,
 * the recipe lookups and the display.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Unity.Mathematics;
using UnityEngine;
using Assets.Scripts.Settings;

public class ProductionSection : DetailDisplaySectionOccupant
{

    public ValueChooser ProductChooser;
    public ProgressBar Progress;
    public Transform InputMaterials;
    public ResourceBox InputMaterialsPrefab;
    public ResourceBox OutputMaterial;
    public GameObject ProductionProgressSection;
    
    public GameObject HeartbeatBox;
    public Animator HeartbeatAnimator;
    public TMPro.TextMeshProUGUI HeartbearFrequencyLabel;
    
    public GameObject PoopBox;
    public Animator PoopAnimator;
    
    [Space]
    public HumidityDisplay HumidityWorkSpeedDisplay;

    public override void Init(World world, FieldOccupant occupant)
    {
        base.Init(world, occupant);

        FillProductChooser(world, occupant);
        UpdateMaterials(world, occupant);
        UpdateWorkSpeedUis(world, occupant);
    }

    /// <summary>
    /// activeProduct is a position in the filtered list, not a recipe index; if the stored recipe
    /// is filtered out, it falls back to the first entry.
    /// </summary>
    private unsafe void FillProductChooser(World world, FieldOccupant occupant)
    {
        var products = new List<ProductInfo>();

        int activeProduct = -1;
        int counter = 0;
        
        for (int i = 0; i < occupant.Settings.Building.Production.Products.Length; i++)
        {
            var item = occupant.Settings.Building.Production.Products[i];
            // A recipe is skipped only when it names a required research and that research is
            // locked or the recipe is hidden; recipes without a research requirement are always
            // listed.
            if (item.RequiredResearch && (!world.Research.IsUnlocked(item.RequiredResearch) || item.IsHidden))
            {
                continue;
            }
            ProductInfo info = new(item.ProductName.ToString(), (byte)i);
            products.Add(info);
            if (occupant.Cold->Production_ProductionIndex == info.Index)
            {
                activeProduct = counter;
            }
            counter++;
        }
        
        if (activeProduct < 0)
        {
            activeProduct = 0;
        }

        // With zero or one visible recipe, the chooser is hidden and the stored index is written
        // directly: the single recipe's index, or 0 when none is visible. For example, if only
        // recipe 3 is unlocked, Production_ProductionIndex becomes 3.
        if (products.Count <= 1)
        {
            ProductChooser.gameObject.SetActive(false);
            occupant.Cold->Production_ProductionIndex = products.Count == 1 ? products[0].Index : (byte)0;
            return;
        }
        
        ProductChooser.gameObject.SetActive(true);
        ProductChooser.Init("MainScene/DetailDisplay/Production/Product", products);
        ProductChooser.SetSelectedIndex(activeProduct);
    }

    /// <summary>
    /// Rebuilds the recipe display from scratch. Old ingredient boxes are destroyed and one box per
    /// ingredient is instantiated from the prefab. The output, heartbeat and poop boxes are then
    /// switched for the stored recipe.
    /// </summary>
    private unsafe void UpdateMaterials(World world, FieldOccupant occupant)
    {
        foreach (var item in InputMaterials.GetComponentsInChildren<ResourceBox>(true))
        {
            Destroy(item.gameObject);
        }

        // An index of 255 hides every production widget and returns before the Products array is
        // indexed.
        if (occupant.Cold->Production_ProductionIndex == 255)
        {
            OutputMaterial.gameObject.SetActive(false);
            InputMaterials.gameObject.SetActive(false);
            ProductionProgressSection.SetActive(false);
            HeartbeatBox.SetActive(false);
            PoopBox.SetActive(false);
            return;
        }
        
        var currentRecipe = occupant.Settings.Building.Production.Products[occupant.Cold->Production_ProductionIndex];
        
        InputMaterials.gameObject.SetActive(currentRecipe.Ingredients.Length >  0);
        
        foreach (var item in currentRecipe.Ingredients)
        {
            var resBox = Instantiate(InputMaterialsPrefab, InputMaterials);
            resBox.InitCustomAmount(world, item.Resource.ResourceID, item.Amount);
        }

        // The output box appears only for recipes whose Type flags include Resource.
        if (currentRecipe.Type.HasFlag(BuildingProductionSettings.ProductionType.Resource))
        {
            OutputMaterial.gameObject.SetActive(true);
            OutputMaterial.InitCustomAmount(world, currentRecipe.Product.ResourceID, currentRecipe.ProductCount);
        }
        else
        {
            OutputMaterial.gameObject.SetActive(false);
        }


        // Heartbeat and poop boxes exclude each other and are shown only for automatic recipes
        // with the matching update type; any other case hides both.
        if (currentRecipe.ProductionAutomatic)
        {
            if (currentRecipe.UpdateType == WorkUpdateType.Heartbeat)
            {
                HeartbeatBox.SetActive(true);
                PoopBox.SetActive(false);
            }
            else if(currentRecipe.UpdateType == WorkUpdateType.Poop)
            {
                PoopBox.SetActive(true);
                HeartbeatBox.SetActive(false);
            }
            else
            {
                HeartbeatBox.SetActive(false);
                PoopBox.SetActive(false);
            }
        }
        else
        {
            HeartbeatBox.SetActive(false);
            PoopBox.SetActive(false);
        }
    }

    private void UpdateWorkSpeedUis(World world, FieldOccupant occupant)
    {
        // When no recipe is current, the humidity display is left as it was.
        if (!FieldOccupantUtil.GetCurrentProductionItem(occupant, out var currentRecipe))
        {
            // nothing is selected any ways...
            return;
        }

        if (currentRecipe.HasWorkSpeedMultiplierType(BuildingProductionSettings.WorkSpeedMultiplierType.Humidity))
        {
            HumidityWorkSpeedDisplay.gameObject.SetActive(true);
            HumidityWorkSpeedDisplay.Init(world, occupant);
        }
        else
        {
            HumidityWorkSpeedDisplay.gameObject.SetActive(false);
        }
    }

    public override unsafe void UpdateUi(World world, FieldOccupant occupant)
    {
        if (ProductChooser.gameObject.activeInHierarchy)
        {
            ProductChooser.UpdateUi();
            if (ProductChooser.GetSelectedValue() is ProductInfo info)
            {
                // Production switches, and materials and work speed UI are rebuilt, only when the
                // selection really changes, so the boxes are not recreated every frame.
                if (occupant.Cold->Production_ProductionIndex != info.Index)
                {
                    FieldOccupantSystem.SwitchProduction(world, occupant, info.Index);
                    UpdateMaterials(world, occupant);
                    UpdateWorkSpeedUis(world, occupant);
                }
            }
        }

        if (HumidityWorkSpeedDisplay.gameObject.activeInHierarchy)
        {
            HumidityWorkSpeedDisplay.UpdateUi(world, occupant);
        }
        
        ProductionProgressSection.SetActive(true);
        // The bar runs from 0 to 100. For example, Work.Percentage 0.457 during production shows
        // 45, and any other work type shows 0.
        int progress = occupant.Cold->Work.Type == WorkType.Production ? (int)(occupant.Cold->Work.Percentage * 100) : 0;
        Progress.UpdateUi(
            LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/Production/Production"),
            100, progress);

        if (occupant.Cold->Production_ProductionIndex != 255)
        {
            var resBoxes = InputMaterials.GetComponentsInChildren<ResourceBox>(this.transform);
            var recipe = occupant.Settings.Building.Production.Products[occupant.Cold->Production_ProductionIndex];
            // Ingredient boxes are paired with ingredients by position, in the order
            // UpdateMaterials created them.
            for (int i = 0; i < recipe.Ingredients.Length; i++)
            {
                var resBox = resBoxes[i];
                var ingredient = recipe.Ingredients[i];
                var slot = world.ResourceSlot(ingredient.Resource.ResourceID, occupant.Position);

                // A shortfall shows stock over need: 3 in the slot with 5 needed shows "3/5",
                // while 7 in the slot shows just "5". The fill is given the need and the stock.
                if (slot->Amount < ingredient.Amount)
                {
                    resBox.UpdateAmount(slot->Amount + "/" + ingredient.Amount);
                }
                else
                {
                    resBox.UpdateAmount("" + ingredient.Amount);
                }
                resBox.UpdateFill(ingredient.Amount, slot->Amount);
            }

            // These triggers fire only on the tick where the animal system recorded a poop or
            // heartbeat, so each event starts one animation. Both animators use the trigger named
            // Heartbeat.
            if (world.Animal.LastPoopTime == world.Time.Time)
            {
                PoopAnimator.SetTrigger("Heartbeat");
            }
            
            if (HeartbeatBox.activeInHierarchy)
            {
                // The rate is formatted with "#.0" (72.46 becomes "72.5"), inserted as the Value
                // parameter, and fixed for right-to-left languages.
                string value = LocalizationManager.GetTranslation("Common/Time/BeatPerMinuteUnit");
                LocalizationManager.ApplyLocalizationParams(ref value, "Value",
                    (world.Animal.Stats[AnimalSystem.Heartbeat]).ToString("#.0"));
                value = LocalizationManager.FixRTL_IfNeeded(value);
                HeartbearFrequencyLabel.text = value;
            }
            if (world.Animal.LastHeartbeatTime == world.Time.Time)
            {
                HeartbeatAnimator.SetTrigger("Heartbeat");
            }

            // The output box is full while Work.Percentage is above zero and empty at zero.
            OutputMaterial.UpdateFill(1, occupant.Cold->Work.Percentage > 0 ? 1 : 0);
        }
    }

    public override bool UseNavigator()
    {
        return ProductChooser.IsActive(); // only if multiple products are active
    }

    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type != OccupantType.Building)
        {
            return false;
        }

        if (occupant.State != FieldOccupantState.Complete)
        {
            return false;
        }

        if (!occupant.HasFunction(BuildingFunction.Production))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Chooser entry: Name is shown through ToString, and Index is the position in Products.
    /// </summary>
    private class ProductInfo
    {
        public byte Index;
        public string Name;

        public ProductInfo(string name, byte index)
        {
            Index = index;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
