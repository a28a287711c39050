/*
 * Serializable configuration data for buildings. BuildingSettings carries a BuildingFunction flag
 * set and one sub-settings struct per function: collection, plantation, production, storage,
 * missions, housing and the rest. Most sub-structs have a Validate method that runs its checks in
 * order. On the first failure it writes a readable reason into the ref message and returns false,
 * and it leaves message untouched on success. The OccupantSettings argument is read only by the
 * animal mission check. The helper methods at the end of BuildingSettings derive tool, recharge
 * and radius capabilities from the function flags alone.
 */
using System;
using System.Linq;

using Assets.Scripts.Settings;

using I2.Loc;

using MSLib.Linq;

using UnityEngine;
using UnityEngine.Serialization;

using Random = System.Random;

#pragma warning disable 0282

/// <summary>
/// A resource reference paired with a fixed amount, used for construction costs, production
/// ingredients and seeds.
/// </summary>
[Serializable] public struct ResourceAmount
{
    public ResourceSetting Resource;
    public int Amount;

    /// <summary>
    /// Only checks that a resource is referenced; Amount may still be zero or negative.
    /// </summary>
    public bool Valid()
    {
        return Resource != null;
    }

    /// <summary>
    /// Dereferences Resource without a null check, so callers should check Valid first;
    /// right-to-left languages get the ToStringNoRTL form of the name.
    /// </summary>
    public string GetName()
    {
        if (LocalizationManager.IsRight2Left)
        {
            return Resource.Name.ToStringNoRTL();
        }
        else
        {
            return Resource.Name.ToString();
        }
    }


}

/// <summary>
/// Like ResourceAmount, but when Random is set the amount comes from RandomRange and Amount is
/// ignored.
/// </summary>
[Serializable] public struct RandomResourceAmount
{
    public ResourceSetting Resource;
    public int Amount;
    public RangeInt RandomRange;
    public bool Random;

    /// <summary>
    /// With Random off the seed is ignored and Amount is returned as is.
    /// </summary>
    public int GetAmount(int seed)
    {
        if (!Random)
        {
            return Amount;
        }

        return RandomRange.RandomFromSeed(seed);
    }

    /// <summary>
    /// The caller's generator is passed on only when Random is set, so with Random off rng is not
    /// touched at all.
    /// </summary>
    public int GetAmount(Random rng)
    {
        if (!Random)
        {
            return Amount;
        }

        return RandomRange.Random(rng);
    }

    public bool Valid()
    {
        return Resource != null;
    }

    public string GetName()
    {
        if (LocalizationManager.IsRight2Left)
        {
            return Resource.Name.ToStringNoRTL();
        }
        else
        {
            return Resource.Name.ToString();
        }
    }


}

[Serializable] public class CollectPrioritySetting
{
    public OccupantSettings Occupant;
    public bool SamePriorityAsNext;
}

[Serializable] public struct BuildingCollectSettings
{
    [FormerlySerializedAs("GatherTargets")]
    public OccupantSettings[] CollectTargets;
    public bool HasCustomCollectPriority;
    public CollectPrioritySetting[] CollectPriority;
    [Range(0,1)]
    public float CollectTimeReduction;

    /// <summary>
    /// Checks, in order, that targets exist, that each target is a resource stack or a collectable
    /// plant, and that any custom priority list names the same occupants as the targets;
    /// occupantSettings is not read.
    /// </summary>
    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        if (CollectTargets == null || CollectTargets.Length == 0)
        {
            message = "Collection->GatherTarget required";
            return false;
        }

        for (int i = 0; i < CollectTargets.Length; i++)
        {
            var target = CollectTargets[i];
            
            // Rejects any type other than Plant or ResourceStack, and rejects plants whose
            // PlantFunction flags lack Collectable.
            if ((target.Type != OccupantType.Plant && target.Type != OccupantType.ResourceStack) || (target.Type == OccupantType.Plant && !target.Plant.Function.Has(PlantFunction.Collectable)))
            {
                message = $"Collection->GatherTarget {target.Name} has to be a resource stack or plant with Function Collectable";
                return false;
            }
        }

        // The priority list is only checked when custom priority is enabled; otherwise
        // CollectPriority may be empty or stale.
        if (HasCustomCollectPriority)
        {
            if (CollectPriority == null || CollectPriority.Length == 0)
            {
                message = "No Collect Priority set";
                return false;
            }

            // Copied into locals because lambdas inside a struct instance method cannot capture
            // this, so the fields cannot be used in the lambdas directly.
            var collectTargets = CollectTargets;
            var collectPriority = CollectPriority;
            // Both directions must hold: targets {A, B} with priority {A} fails because B is
            // missing, and priority {A, C} fails because C is not a target; duplicates and order
            // are not checked.
            if (collectTargets.Any(t => !collectPriority.Any(p => p.Occupant == t)) || collectPriority.Any(p => !collectTargets.Contains(p.Occupant)))
            {
                message = "All occupants in Collect Targets must be reflected in Collect Priority";
                return false;
            }
        }

        return true;
    }
}

[Serializable] public struct OccupantPlantationSetting
{
    public OccupantSettings Occupant;
    public bool RequireSeedResource;
    public ResourceAmount Seed;
    public bool NeedsResearch;
    public ResearchSetting RequiredResearch;

    /// <summary>
    /// Validates this instance; the settings parameter is not read. Occupant is tested for null
    /// first because the last check dereferences Occupant.Type.
    /// </summary>
    public bool Validate(OccupantPlantationSetting settings, ref string message)
    {
        if (Occupant == null)
        {
            message = "Occupant required";
            return false;    
        }
        
        // Seed is only required when RequireSeedResource is set; NeedsResearch and
        // RequiredResearch are not checked here.
        if (RequireSeedResource && Seed.Resource == null)
        {
            message = "Seed Resource required";
            return false;
        }

        if (RequireSeedResource && Seed.Amount <= 0)
        {
            message = "Seed Amount must be greater than 0";
            return false;
        }

        if (Occupant.Type != OccupantType.Plant)
        {
            message = "PlantedOccupant has to be a plant";
            return false;
        }
        
        return true;
    }
}

[Serializable] public struct BuildingPlantationSettings
{
    public OccupantPlantationSetting[] PlantSettings;

    /// <summary>
    /// Only requires a non-empty list; the individual OccupantPlantationSetting entries are not
    /// validated by this method.
    /// </summary>
    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        if (PlantSettings == null || PlantSettings.Length == 0)
        {
            message = $"Plantation->PlantSettings required";
            return false;
        }
        
        return true;
    }
}

[Serializable] public struct BuildingProductionSettings
{
    /// <summary>
    /// Flags, so one product can combine kinds, e.g. Resource | Worker = 3, and Validate then
    /// applies the rules of every set bit.
    /// </summary>
    [Flags]
    public enum ProductionType
    {
        None = 0,
        Resource = 1 << 0,
        Worker = 1 << 1,
        AnimalStatChange = 1 << 2,
    }

    [Flags]
    public enum WorkSpeedMultiplierType
    {
        None = 0,
        Humidity = 1 << 0,
    }

    [Serializable]
    public struct ProductionItem 
    {
        public TranslationTerm ProductName;
        public ProductionType Type;
        public bool IsDefault;
        public bool IsHidden;
        
        public bool NeedsResearch;
        public ResearchSetting RequiredResearch;
        public ResourceAmount[] Ingredients;
        public WorkUpdateType UpdateType;
        public float ProductionDuration;
        public bool ProductionAutomatic;
        public WorkSpeedMultiplierType WorkSpeedMultiplier;
        [Utilities.EnumArray(typeof(HumidityType))]
        public float[] WorkSpeedMultiplierHumidity;
        
        [Space]
        public AnimalStatCondition[] StatConditions;

        [Space]
        public ResourceSetting Product;
        /// <summary>
        /// A byte, so the range is 0–255 and the "&lt;= 0" check in Validate only catches 0.
        /// </summary>
        public byte ProductCount;

        [Space]
        public AnimalStatChangeSetting[] StatChanges;

        [Space]
        public WorkerSetting Worker;

        /// <summary>
        /// True if any bit of type is set, unlike BuildingFunctionUtil.Has, which needs all of
        /// them: Type = Resource | Worker queried with Resource | AnimalStatChange returns true.
        /// </summary>
        public bool HasProductionType(ProductionType type)
        {
            return (Type & type) != ProductionType.None;
        }
        
        /// <summary>
        /// Same any-bit test as HasProductionType, applied to the work speed multiplier flags.
        /// </summary>
        public bool HasWorkSpeedMultiplierType(WorkSpeedMultiplierType type)
        {
            return (WorkSpeedMultiplier & type) != WorkSpeedMultiplierType.None;
        }
    }

    public ProductionItem[] Products;

    /// <summary>
    /// Each product is checked independently, and the first failing product stops validation;
    /// occupantSettings is not read.
    /// </summary>
    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        if (Products == null || Products.Length == 0)
        {
            message = "Production->Products required";
            return false;
        }

        for (int i = 0; i < Products.Length; i++)
        {
            var product = Products[i];

            // A product with no type bits would match none of the checks below, so it is rejected
            // outright.
            if (product.Type == ProductionType.None)
            {
                message = "Production->Production type required";
                return false;
            }

            if (product.HasProductionType(ProductionType.Resource))
            {
                if (product.Product == null)
                {
                    message = "Production->Products->Product required";
                    return false;
                }

                if (product.ProductCount <= 0)
                {
                    message = "Production->Products->ProductCount has to be bigger than 0";
                    return false;
                }
            }

            if (product.HasProductionType(ProductionType.AnimalStatChange))
            {
                if (product.StatChanges == null || product.StatChanges.Length == 0)
                {
                    message = "Production->Products->Stat required";
                    return false;
                }
            }

            if (product.HasProductionType(ProductionType.Worker) && product.Worker == null)
            {
                message = "Production->Products->Worker required";
                return false;
            }

            // Ingredients must be a non-null array, but an empty array passes; every entry that is
            // present needs a resource reference.
            if (product.Ingredients == null || product.Ingredients.Any(r => !r.Valid()))
            {
                message = "Production->Products->Ingredients required";
                return false;
            }
        }

        return true;
    }
}

[Serializable] public struct BuildingStorageSettings 
{
    public bool StoreEverything;
    public bool UseStoredRessourcesToEatOnly;
    public ResourceSetting[] Resources;

    /// <summary>
    /// StoreEverything short-circuits, so Resources may be null or contain nulls when it is set.
    /// </summary>
    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        if(StoreEverything)
        {
            return true;
        }

        if (Resources == null || Resources.Length == 0 || Resources.Any(r => r == null))
        {
            message = $"Storage->Resources required";
            return false;
        }

        return true;
    }
}

[Serializable] public struct BuildingAnimalMissionSettings
{
    public EAnimalInteractionCategory Category;
    public bool ShowInStrategyView;
    public AnimalMission[] Missions;

    /// <summary>
    /// Reads settings.Building, so a non-null OccupantSettings must be passed.
    /// </summary>
    public bool Validate(OccupantSettings settings, ref string message)
    {
        if (Missions == null || Missions.Length == 0 || Missions.Any(m => m == null))
        {
            message = $"Mission->Must have missions defined";
            return false;
        }

        // Mission buildings must keep at least one worker, so MinWorkerCount must be 1 or more.
        if (settings.Building.MinWorkerCount == 0)
        {
            message = $"Building is not allowed to decrease workers to zero";
            return false;
        }

        return true;
    }
}
[Serializable] public struct BuildingHousingSettings
{
    public int HousingQuality;
    public int NoOfBeds;

    /// <summary>
    /// Only the bed count is checked; HousingQuality may be any value.
    /// </summary>
    public bool Validate(OccupantSettings settings, ref string message)
    {
        
        if (NoOfBeds <= 0)
        {
            message = $"Housing->Must have at least one bed";
            return false;
        }

        return true;
    }
}

[Serializable] public struct BuildingServiceSettings
{
    public float Duration;
    public WorkerSetting[] WorkerSettings;

    /// <summary>
    /// Duration is not checked; every worker setting entry must be non-null.
    /// </summary>
    public bool Validate(OccupantSettings settings, ref string message)
    {
        if (WorkerSettings == null || WorkerSettings.Length == 0 || WorkerSettings.Any(w => w == null))
        {
            message = $"WorkerSettings->Worker Setting required";
            return false;
        }

        return true;
    }
}

[Serializable] public struct BuildingScoutSettings
{
    public float ViewRadius;

    /// <summary>
    /// Scouting has no required fields, so validation always passes.
    /// </summary>
    public bool Validate(OccupantSettings settings, ref string message)
    {
        return true;
    }
}

[Serializable] public struct RoadSettings
{
    public float MovementSpeed;

    /// <summary>
    /// Roads have no required fields, so validation always passes.
    /// </summary>
    public bool Validate(OccupantSettings settings, ref string message)
    {
        return true;
    }
}

[Serializable] public struct GatherResource
{
    public ResourceSetting Resource;
    public bool NeedsResearch;
    public ResearchSetting RequiredResearch;

    /// <summary>
    /// Declared on a 0–100 scale.
    /// </summary>
    [Range(0, 100)]
    public float Probability;

    /// <summary>
    /// Returns false when Resource is null but never writes message; the settings parameter is not
    /// read.
    /// </summary>
    public bool Validate(GatherResource settings, ref string message)
    {
        return Resource != null;
    }
}

[Serializable] public struct BuildingGatherSettings
{
    public OccupantSettings[] AreaOccupants;
    public GatherResource[] GatherResources;

    [Range(0,1)]
    public float MaxEfficiencyThreshold;
    
    public Range GatherTime;
    public RangeInt GatherAmount;

    /// <summary>
    /// GatherTime, GatherAmount and the individual GatherResource entries are not validated here.
    /// </summary>
    public bool Validate(OccupantSettings settings, ref string message)
    {
        if (AreaOccupants == null || AreaOccupants.Length == 0)
        {
            message = "Gathering->AreaOccupants required";
            return false;
        }

        if (GatherResources == null || GatherResources.Length == 0)
        {
            message = "Gathering->GatherResources required";
            return false;
        }

        // Together with the Range attribute this limits the threshold to values above 0 and up to
        // 1.
        if (MaxEfficiencyThreshold <= 0)
        {
            message = "Max Efficiency Threshold must be larger than 0";
            return false;
        }

        return true;
    }
}

[Serializable] public struct BuildingMiningSettings
{
    public OccupantSettings MiningOccupant;
    public float MiningDuration;
    public int MiningAmount;

    /// <summary>
    /// MiningDuration and MiningAmount are not checked.
    /// </summary>
    public bool Validate(OccupantSettings settings, ref string message)
    {
        if (MiningOccupant == null)
        {
            message = "Mining->MiningOccupant required";
            return false;
        }

        return true;
    }
}

[Serializable] public struct BuildingClimateControlSettings
{
    public Vector2Int TemperatureControlRange;

    /// <summary>
    /// No required fields, so validation always passes.
    /// </summary>
    public bool Validate(OccupantSettings settings, ref string message)
    {
        return true;
    }
}

[Serializable] public struct BuildingWorkerManagementSettings
{
    public float MovementSpeedIncrease;
    public WorkerJobType DefaultJobType;

    /// <summary>
    /// No required fields, so validation always passes.
    /// </summary>
    public bool Validate(OccupantSettings settings, ref string message)
    {
        return true;
    }
}

[Serializable] public struct BuildingToolSettings
{
    public bool UseTool;
    public ResourceSetting Tool;
    public int ToolCapacity;
    public float ToolConsumptionPerAction;
    [Range(0, 1)] public float ToolProductivityGain;

    /// <summary>
    /// When UseTool is off, the remaining fields are ignored and may be left empty.
    /// </summary>
    public bool Validate(OccupantSettings settings, ref string message)
    {
        if (!UseTool) return true;

        if (ToolCapacity <= 0)
        {
            message = "ToolSettings->Tool Capacity needs to be higher than 0";
            return false;
        }

        if (Tool == null)
        {
            message = "ToolSettings->Tool Resource Setting required";
            return false;
        }

        return true;
    }
}

[Serializable] public struct BuildingWorkerRechargeSettings
{
    public bool UseRecharge;
    public ResourceType Type;
    public ResourceSetting Resource;
    public ResourceGroupSetting ResourceGroup;
    public int AmountOfCharges;

    /// <summary>
    /// The required reference depends on Type: Resource needs Resource and ResourceGroup needs
    /// ResourceGroup, and any other Type passes. AmountOfCharges is not checked.
    /// </summary>
    public bool Validate(OccupantSettings settings, ref string message)
    {
        if (!UseRecharge) return true;

        if (Type == ResourceType.Resource && Resource == null)
        {
            message = "WorkerRechargeSettings->Resource required";
            return false;
        }

        if (Type == ResourceType.ResourceGroup && ResourceGroup == null)
        {
            message = "WorkerRechargeSettings->ResourceGroup required";
            return false;
        }

        return true;
    }
}

/// <summary>
/// Top-level building configuration. Every sub-settings struct is always serialized, but the
/// Function flags decide which of them apply, and the helpers below gate features on those flags.
/// </summary>
[Serializable] public struct BuildingSettings
{
    public BuildingFunction Function;
    public BuildingCategory BuildCategory;
    public int OrderInCategory;

    public bool CanBeDisabled;
    public byte Durability;
    public bool CanBeEntered;
    public int Radius;
    public bool HasCustomizablePlot;
    public SpriteData PlotGroundImage;
    public bool SpecifyFieldTypes;
    public FieldSettings[] FieldTypes;

    // Workers And Worker Behaviour
    public byte MinWorkerCount;
    /// <summary>
    /// FormerlySerializedAs keeps data saved under the old field name loading into this field.
    /// </summary>
    [FormerlySerializedAs("WorkerCount")]
    public byte MaxWorkerCount;
    public byte DefaultWorkerCount;
    public WorkerSetting WorkerType;
    public WorkerAnimation WorkerAnimation;
    public bool InstantEmployment;
    public bool InstantUnemployment;
    [Range(0, 1)]
    [FormerlySerializedAs("EmployeePoisonResistance")]
    public float BuildingPoisonResistance;

    // Construction
    public ConstructionSettings ConstructionSettings;
    /// <summary>
    /// Each entry is a ResourceAmount and should satisfy its Valid check.
    /// </summary>
    public ResourceAmount[] ConstructionCost;
    public float ConstructionDuration;
    public float DeconstructionDuration;

    // Slots
    public int ResourceSlotSize;

    // Work Order
    public bool HasCustomWorkOrder;
    /// <summary>
    /// Only relevant when HasCustomWorkOrder is set.
    /// </summary>
    public BuildingFunction[] WorkOrder;

    // Collecting
    public BuildingCollectSettings Collection;

    // Plantation
    public BuildingPlantationSettings Plantation;

    // Production
    public BuildingProductionSettings Production;

    // Storage
    public BuildingStorageSettings Storage;

    // Animal Missions
    public BuildingAnimalMissionSettings Mission;

    // Housing
    public BuildingHousingSettings Housing;
    
    // Service
    public BuildingServiceSettings Service;

    // Scouting
    public BuildingScoutSettings Scouting;

    // Gather
    public BuildingGatherSettings Gathering; 

    // Roadway
    public RoadSettings Road;

    // Mining
    public BuildingMiningSettings Mining;

    // ClimateControl
    public BuildingClimateControlSettings ClimateControl;

    // WorkerManagement
    public BuildingWorkerManagementSettings WorkerManagement;

    // Tools
    public BuildingToolSettings Tool;
    
    // PlantInfectable
    public PlantInfectableSettings Infectable;
    
    public BuildingWorkerRechargeSettings WorkerRecharge;

    /// <summary>
    /// Derived, not stored: a ConstructionDuration of 10 gives a RepairDuration of 40.
    /// </summary>
    public float RepairDuration
    {
        get
        {
            return this.ConstructionDuration * 4;
        }
    }

    /// <summary>
    /// Requires every bit of function, the same as Function.Has(function); passing
    /// BuildingFunction.None always returns true because x &amp; 0 == 0.
    /// </summary>
    public bool HasFunction(BuildingFunction function)
    {
        return (Function & function) == function;
    }

    /// <summary>
    /// True when any one of the four listed functions is present.
    /// </summary>
    public bool CanUseTool()
    {
        return Function.Has(BuildingFunction.Collection)
               || Function.Has(BuildingFunction.Plantation)
               || Function.Has(BuildingFunction.Production)
               || Function.Has(BuildingFunction.Mining);
    }

    /// <summary>
    /// True when the building has Collection or Service.
    /// </summary>
    public bool CanHaveWorkerRecharge()
    {
        return Function.Has(BuildingFunction.Collection) || Function.Has(BuildingFunction.Service);
    }

    /// <summary>
    /// A positive Radius counts only for functions that show the radius setting; otherwise the
    /// value is ignored.
    /// </summary>
    public bool HasRadius()
    {
        return ShowRadiusSetting() && Radius > 0;
    }

    /// <summary>
    /// Storage counts only when the building has workers, so a storage building with MaxWorkerCount
    /// 0 shows no radius.
    /// </summary>
    public bool ShowRadiusSetting()
    {
        return Function.Has(BuildingFunction.Collection)
               || (Function.Has(BuildingFunction.Storage) && MaxWorkerCount > 0)
               || Function.Has(BuildingFunction.Plantation)
               || Function.Has(BuildingFunction.Gathering)
               || Function.Has(BuildingFunction.ClimateControl);
    }
}
