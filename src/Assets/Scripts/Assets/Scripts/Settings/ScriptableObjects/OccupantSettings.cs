/*
 * Defines one kind of map occupant, with its name, sprites, random visual variation, effects and
 * sounds, footprint, walk cost and type-specific settings blocks. Building, plant, resource stack
 * and parasite are among the OccupantType values. Each Validate method returns true at once unless
 * Type matches its kind, then checks the matching block and passes a message back through a ref
 * string. RegionDependingOnOccupant likewise reads Type together with the building block.
 */
using System;
using Assets.Scripts.Settings;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using Utilities;
using Assets.Scripts.Settings.GraphicsSettings;

public class OccupantSettings : ScriptableObjectGUID
{
    /// <summary>
    /// Fixed limits on workers, residents and errors; as constants they can't be tuned per asset.
    /// </summary>
    public const int MAX_WORKER_COUNT = 12;
    public const int MAX_RESIDENT_COUNT = 32;
    public const int MAX_ERROR_COUNT = 16;

    /// <summary>
    /// NonSerialized, so SpriteDataIndex and VariantCount are not saved with the asset and hold
    /// their default of 0 after it loads.
    /// </summary>
    [NonSerialized]
    public ushort SpriteDataIndex;
    [NonSerialized]
    public byte VariantCount;

    /// <summary>
    /// FormerlySerializedAs lets assets that stored this value under _Type still load it into Type.
    /// DisableInPlayMode makes the field read-only in the inspector while playing.
    /// </summary>
    [FormerlySerializedAs("_Type"), DisableInPlayMode]
    public OccupantType Type;

    [Space, DisableInPlayMode]
    public TranslationTerm Name;
    public TranslationTerm Description;
    public bool HideInGlossary;

    public AnimalRegionType Region;

    
    public bool RemoveWhenPlacingBuildingOnTop;
    public bool NoDoor;

    [Tooltip("Offset from SpritePivot to door")]
    public Vector2 DoorOffset;
    public Sprite Icon;

    public SpriteList[] SpriteList;
    public SpriteSet[] AdditionalSprites;
    public bool HasRandomAnimationOffset;

    public Vector2 SpritePivot;
    public float RandomScale;
    public Vector2 RandomOffset;
    public bool RandomFlip;
    [FormerlySerializedAs("RandomHSVOffset")]
    public Vector3 RandomRGBOffset;

    public OccupantParticleEffectSetting[] ParticleEffects;
    public OccupantSoundEffectSetting[] ClickSoundEffects;
    public OccupantSoundEffectSetting[] AlwaysActiveEffects;

    /// <summary>
    /// Footprint in grid cells, 1 by 1 by default; plant follow-up and infection occupants are
    /// checked against this size.
    /// </summary>
    [Space]
    public GridPosition Size = new GridPosition(1, 1);

    [Tooltip("Cost for a Worker to walk through this occupant")]
    public int WalkCost = 10;
    public Vector3 NotificationPosition = new Vector3(0, 5f);
    
    [InlineTitle]
    public BuildingSettings Building;
    [InlineTitle]
    public PlantSettings Plant;

    /// <summary>
    /// SerializeReference lets the array hold instances of different classes behind the interface,
    /// and starting from an empty array keeps a new asset from having a null array.
    /// </summary>
    [SerializeReference]
    [InlineTitle]
    public ICustomBehaviour[] CustomBehaviours = Array.Empty<ICustomBehaviour>();

    [InlineTitle]
    public ResourceStackSetting ResourceStackSettings;
    [InlineTitle]
    public ParasiteSettings ParasiteSettings;

    /// <summary>
    /// Non-buildings pass at once. The checks read the Building field. They reject Storage mixed
    /// with other functions, demand a WorkerType when workers are allowed, then run the Validate of
    /// each flagged function's block in a fixed order, and finally tool and worker recharge. The
    /// first failure returns false with the message that block wrote.
    /// </summary>
    public bool ValidateBuilding(BuildingSettings settings, ref string message)
    {
        if (Type != OccupantType.Building)
        {
            return true;
        }

        var function = Building.Function;

        // Storage must stand alone. Storage by itself passes, but Storage together with Housing
        // has the Storage flag yet differs from Storage, so it fails.
        if (function.Has(BuildingFunction.Storage) &&
            function != BuildingFunction.Storage)
        {
            message = "Storage function can't be combined with any other function";
            return false;
        }


        // A MaxWorkerCount of 0 needs no WorkerType; any positive count does.
        if (Building.MaxWorkerCount > 0 && Building.WorkerType == null)
        {
            message = "WorkerType required";
            return false;
        }

        if (Building.Function.Has(BuildingFunction.Collection) && !Building.Collection.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.Plantation) && !Building.Plantation.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.Production) && !Building.Production.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.Storage) && !Building.Storage.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.Housing) && !Building.Housing.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.AnimalMissionGiver) && !Building.Mission.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.Service) && !Building.Service.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.Scout) && !Building.Scouting.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.Gathering) && !Building.Gathering.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.Mining) && !Building.Mining.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.ClimateControl) && !Building.ClimateControl.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.Infectable) && !Building.Infectable.Validate(this, ref message))
        {
            return false;
        }

        if (Building.Function.Has(BuildingFunction.WorkerManagement) && !Building.WorkerManagement.Validate(this, ref message))
        {
            return false;
        }

        if (Building.CanUseTool() && !Building.Tool.Validate(this, ref message))
        {
            return false;
        }

        if (Building.CanHaveWorkerRecharge() && !Building.WorkerRecharge.Validate(this, ref message))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same pattern for plants: non-plants pass, then each flagged function's block is validated in
    /// order until one fails. Only Reproducible takes the type argument, which it can set to
    /// Warning.
    /// </summary>
    public bool ValidatePlant(PlantSettings settings, ref string message, ref InfoMessageType? type)
    {
        if (Type != OccupantType.Plant)
        {
            return true;
        }

        if (Plant.Function.Has(PlantFunction.LifeCycle) && !Plant.LifeCycle.Validate(this, ref message))
        {
            return false;
        }

        if (Plant.Function.Has(PlantFunction.Collectable) && !Plant.Collectable.Validate(this, ref message))
        {
            return false;
        }

        if (Plant.Function.Has(PlantFunction.Reproducible) && !Plant.Reproducible.Validate(this, ref message, ref type))
        {
            return false;
        }

        if (Plant.Function.Has(PlantFunction.MiningSpot) && !Plant.Mining.Validate(this, ref message))
        {
            return false;
        }

        if (Plant.Function.Has(PlantFunction.Infectable) && !Plant.Infectable.Validate(this, ref message))
        {
            return false;
        }

        if (Plant.Function.Has(PlantFunction.Infector) && !Plant.Infector.Validate(this, ref message))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true whatever Type is; message and type are not touched.
    /// </summary>
    public bool ValidateResourceStack(ResourceStackSetting settings, ref string message, ref InfoMessageType? type)
    {
        if (Type != OccupantType.ResourceStack)
        {
            return true;
        }

        return true;
    }

    /// <summary>
    /// Like ValidateResourceStack, returns true for every input.
    /// </summary>
    public bool ValidateParasite(ParasiteSettings settings, ref string message, ref InfoMessageType? type)
    {
        if (Type != OccupantType.Parasite)
        {
            return true;
        }

        return true;
    }

    /// <summary>
    /// True only for a building whose functions include Mining; plants and other types return
    /// false.
    /// </summary>
    public bool RegionDependingOnOccupant()
    {
        return Type == OccupantType.Building && Building.Function.Has(BuildingFunction.Mining);
    }
}
