/*
 * Collects general extension helpers and the game's shared enums, structs and interfaces. The
 * helpers cover weighted and uniform random picks from arrays and lists, Unity UI layout and
 * scrolling, component lookup, a canvas fade coroutine, and binary read/write pairs for save data.
 * Each Write overload emits fields in the same order its Read counterpart consumes them, so the
 * two sides must change together. The scrolling helpers build on TransformBoundsTo, which shares
 * one static corner buffer across calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using UnityEngine.UI;
using Random = System.Random;
using Assets.Scripts.Gameplay.Events;
using Assets.Scripts.Gameplay.Plants;

[Serializable]
public enum EAntiAliasingMode
{
    Off,
    Normal,
    High
};

[Serializable]
public enum ETextureQuality
{
    Low,
    Medium,
    High
};

[Serializable]
public enum EThresholdType
{
    GreaterThan,
    SmallerThan
}


namespace Assets.Scripts.HelperStructs
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Builds a new string from the characters in reverse order, e.g. "abc" becomes "cba".
        /// </summary>
        public static string ReverseString(this string value)
        {
            return new string(value.ToCharArray().Reverse().ToArray());
        }

        /// <summary>
        /// Maps aValue linearly from [aIn1, aIn2] to [aOut1, aOut2] and clamps the result to the
        /// ends. For example, value 5 with input 0..10 and output 100..200 gives t = 0.5 and so
        /// 150; value 12 gives t = 1.2 and returns 200.
        /// </summary>
        public static float RemapClamped(
            this float aValue,
            float aIn1,
            float aIn2,
            float aOut1,
            float aOut2)
        {
            var t = (aValue - aIn1) / (aIn2 - aIn1);
            if (t > 1f)
                return aOut2;
            return t < 0.0 ? aOut1 : aOut1 + (aOut2 - aOut1) * t;
        }

        /// <summary>
        /// Scales NextDouble's [0, 1) result into [minimum, maximum), so maximum itself is never
        /// returned.
        /// </summary>
        public static float Next(this Random rnd, float minimum, float maximum)
        {
            return (float)(rnd.NextDouble() * (maximum - minimum) + minimum);
        }

        /// <summary>
        /// These overloads only adapt their arguments: weight functions without an index are
        /// wrapped to ignore it, and seed overloads create a Random. All of them end in the List or
        /// array version that takes an indexed weight function and a Random.
        /// </summary>
        public static T RandomItemProbability<T>(this T[] list, Func<T, float> probabilityFunc, int seed)
        {
            return RandomItemProbability(list, (a, i) => probabilityFunc(a), seed);
        }

        public static T RandomItemProbability<T>(this T[] list, Func<T, float> probabilityFunc, Random rng)
        {
            return RandomItemProbability(list, (a, i) => probabilityFunc(a), rng);
        }

        /// <summary>
        /// A fresh Random is seeded on each call, so the same seed, items and weights always give
        /// the same pick.
        /// </summary>
        public static T RandomItemProbability<T>(this T[] list, Func<T, int, float> probabilityFunc, int seed)
        {
            var rng = new System.Random(seed);
            return RandomItemProbability(list, probabilityFunc, rng);
        }

        public static T RandomItemProbability<T>(this List<T> list, Func<T, float> probabilityFunc, int seed)
        {
            return RandomItemProbability(list, (a, i) => probabilityFunc(a), seed);
        }

        public static T RandomItemProbability<T>(this List<T> list, Func<T, float> probabilityFunc, Random rng)
        {
            return RandomItemProbability(list, (a, i) => probabilityFunc(a), rng);
        }

        public static T RandomItemProbability<T>(this List<T> list, Func<T, int, float> probabilityFunc, int seed)
        {
            var rng = new Random(seed);
            return RandomItemProbability(list, probabilityFunc, rng);
        }

        /// <summary>
        /// Picks an item with chance proportional to its weight. The first pass sums the positive
        /// weights; the roll falls in [0, total); the second pass adds weights again and returns
        /// the first item whose running sum passes the roll. For example, weights 1 and 3 give a
        /// total of 4: a roll of 0.5 picks the first item and a roll of 2 picks the second. The
        /// weight function is called more than once per item, so it must return the same value each
        /// time.
        /// </summary>
        public static T RandomItemProbability<T>(this List<T> list, Func<T, int, float> probabilityFunc, Random rng)
        {
            var totalProbability = 0f;
            for (var i = 0; i < list.Count; i++)
            {
                // Weights of zero or below add nothing, so such items can never be picked by the
                // scan.
                if (probabilityFunc(list[i], i) > 0)
                {
                    totalProbability += probabilityFunc(list[i], i);
                }
            }

            var roll = rng.NextDouble() * totalProbability;
            var currentScan = 0f;
            for (var i = 0; i < list.Count; i++)
            {
                var probability = probabilityFunc(list[i], i);
                currentScan += probability > 0 ? probability : 0;
                // The strict comparison means an item whose running sum does not rise above the
                // previous one cannot be chosen.
                if (roll < currentScan)
                {
                    return list[i];
                }
            }

            // This is reached when no item was chosen, for example when all weights are zero so
            // the roll is 0 and no running sum exceeds it; in that case an item is picked
            // uniformly instead.
            return list.RandomItem(rng);
        }

        /// <summary>
        /// Works like the List version, but it compares with &lt;=. With all weights zero, the roll
        /// 0 already equals the first running sum, so the first item is returned.
        /// </summary>
        public static T RandomItemProbability<T>(this T[] list, Func<T, int, float> probabilityFunc, Random rng)
        {
            var totalProbability = 0f;
            for (var i = 0; i < list.Length; i++)
            {
                if (probabilityFunc(list[i], i) > 0)
                {
                    totalProbability += probabilityFunc(list[i], i);
                }
            }

            var roll = rng.NextDouble() * totalProbability;
            var currentScan = 0f;
            for (var i = 0; i < list.Length; i++)
            {
                currentScan += probabilityFunc(list[i], i) > 0 ? probabilityFunc(list[i], i) : 0;
                if (roll <= currentScan)
                {
                    return list[i];
                }
            }

            return list.RandomItem(rng);
        }

        /// <summary>
        /// Picks uniformly because the upper bound of Random.Next is exclusive; an empty list
        /// yields default(T) rather than throwing.
        /// </summary>
        public static T RandomItem<T>(this List<T> list, Random rnd)
        {
            if (list.Count == 0)
                return default;
            return list[rnd.Next(0, list.Count)];
        }

        public static T RandomItem<T>(this T[] array, Random rnd)
        {
            if (array.Length == 0)
                return default;
            return array[rnd.Next(0, array.Length)];
        }

        /// <summary>
        /// Object.Destroy is deferred until the end of the current frame, so the children stay in
        /// the hierarchy while this loop walks over them.
        /// </summary>
        public static void DestroyAllChildren(this Transform t)
        {
            foreach (Transform c in t)
            {
                UnityEngine.Object.Destroy(c.gameObject);
            }
        }

        /// <summary>
        /// A shared scratch array that GetWorldCorners fills on each call, so no new array is
        /// allocated per call; its values are read before TransformBoundsTo returns.
        /// </summary>
        static Vector3[] corners = new Vector3[4];
        /// <summary>
        /// Returns the axis-aligned box around source's four world corners, as seen in target's
        /// local space. A null source yields an empty Bounds centred on the origin.
        /// </summary>
        public static Bounds TransformBoundsTo(this RectTransform source, Transform target)
        {
            var bounds = new Bounds();

            if (source != null)
            {
                source.GetWorldCorners(corners);

                var vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                var vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

                var matrix = target.worldToLocalMatrix;
                for (var j = 0; j < 4; j++)
                {
                    var v = matrix.MultiplyPoint3x4(corners[j]);
                    vMin = Vector3.Min(v, vMin);
                    vMax = Vector3.Max(v, vMax);
                }

                // The box starts as a zero-size box at the minimum corner, then grows to include
                // the maximum corner, so it spans exactly vMin to vMax.
                bounds = new Bounds(vMin, Vector3.zero);
                bounds.Encapsulate(vMax);
            }

            return bounds;
        }

        /// <summary>
        /// Turns a distance in viewport-local units into a fraction of the scrollable range on the
        /// given axis (0 = x, 1 = y). The range is the content size minus the viewport size.
        /// </summary>
        public static float NormalizeScrollDistance(this ScrollRect scrollRect, int axis, float distance)
        {
            var viewRect = scrollRect.viewport != null
                ? scrollRect.viewport
                : scrollRect.GetComponent<RectTransform>();

            var viewBounds = new Bounds(viewRect.rect.center,
                viewRect.rect.size);
            var contentBounds = scrollRect.content == null
                ? new Bounds()
                : scrollRect.content.TransformBoundsTo(viewRect);
            // For example, content 1000 high in a 400-high viewport leaves 600 units of travel, so
            // a distance of 150 becomes 0.25.
            var totalSize = contentBounds.size[axis] - viewBounds.size[axis];
            return distance / totalSize;
        }

        /// <summary>
        /// Scrolls only vertically, by the offset between the viewport centre and the target centre
        /// converted into a normalized step. The result is clamped so the position stays within [0,
        /// 1].
        /// </summary>
        public static void ScrollToCenter(this ScrollRect scrollRect, RectTransform target)
        {
            var viewRect = scrollRect.viewport != null
                ? scrollRect.viewport
                : scrollRect.GetComponent<RectTransform>();
            var viewBounds = viewRect.rect;
            var targetBounds = target.TransformBoundsTo(viewRect);

            var distanceFromViewCenter = viewBounds.center.y - targetBounds.center.y;
            // When the target lies below the viewport centre, the distance is positive and the
            // normalized position decreases, which moves the view down towards the target.
            var newNormalizedPosition = scrollRect.verticalNormalizedPosition -
                                        scrollRect.NormalizeScrollDistance(1, distanceFromViewCenter);
            scrollRect.verticalNormalizedPosition = Mathf.Clamp(newNormalizedPosition, 0, 1);
        }

        /// <summary>
        /// Links each selectable's up and down navigation to its neighbours in list order. The
        /// first item keeps its existing up link, the last keeps its existing down link, and left
        /// and right links are left unchanged.
        /// </summary>
        public static void CreateExplicitNavigation(this List<Selectable> list)
        {
            for (var i = 0; i < list.Count; i++)
            {
                var selectable = list[i];
                // Navigation is a struct, so this is a copy; it only takes effect when assigned
                // back at the end of the loop.
                var navigation = selectable.navigation;
                navigation.mode = Navigation.Mode.Explicit;

                if (i > 0)
                {
                    navigation.selectOnUp = list[i - 1];
                }

                if (i < list.Count - 1)
                {
                    navigation.selectOnDown = list[i + 1];
                }

                selectable.navigation = navigation;
            }
        }

        /// <summary>
        /// Returns the index of the item whose colour has the smallest ColorUtil.Distance to
        /// targetColor. On ties the earliest item wins, and an empty array gives -1.
        /// </summary>
        public static int IndexOfBestMatchingColorItem<T>(this T[] array, Func<T, Color> getColor, Color targetColor)
        {
            var minDistance = float.MaxValue;
            var indexOfBestItem = -1;
            for (var i = 0; i < array.Length; i++)
            {
                var item = array[i];
                var itemColor = getColor(item);
                var currentDistance = Utilities.ColorUtil.Distance(itemColor, targetColor);
                if (currentDistance < minDistance)
                {
                    indexOfBestItem = i;
                    minDistance = currentDistance;
                }
            }

            return indexOfBestItem;
        }

        /// <summary>
        /// Returns the existing component of type T, or adds one only if none is found.
        /// </summary>
        public static T GetOrAddComponent<T>(
            this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            if (component != null)
            {
                return component;
            }

            return gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Fisher–Yates shuffle in place. Working from the end, each position n swaps with a random
        /// index in [0, n], which covers every ordering with equal chance given a uniform rng.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, System.Random rng)
        {
            var n = list.Count;
            while (n > 1)
            {
                n--;
                var k = rng.Next(n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Builds the expected sprite state and the mask of relevant condition types from the
        /// setting. It then checks the occupant's sprite state against them.
        /// </summary>
        public static bool IsValid(this SpriteConditionSetting setting, FieldOccupant occupant)
        {
            var conditionMask = SpriteCondition.CreateConditionTypeMask(setting);
            var state = SpriteCondition.CreateState(setting);
            unsafe
            {
                // Reads through the occupant's Hot pointer, so this needs an unsafe context and
                // relies on the pointer being set for this occupant.
                return occupant.Hot->SpriteState.IsValid(state, conditionMask);
            }
        }

        /// <summary>
        /// Coroutine that moves the canvas alpha towards 1 (fade in) or 0 (fade out) once per
        /// frame. Progress runs from 0 to 1 and is optionally reshaped by the curve before
        /// interpolating from the starting alpha.
        /// </summary>
        public static IEnumerator Fade(this CanvasGroup canvas, World world, bool fadeIn, float fadeTime,
            AnimationCurve curve = null)
        {
            float time = 0f;
            float currentAlpha = canvas.alpha;
            var targetAlpha = fadeIn ? 1 : 0;
            // The duration is scaled by the distance left to travel. For example, fading in from
            // alpha 0.25 with fadeTime 2 takes (1 - 0.25) / 1 * 2 = 1.5 seconds, and fading out
            // from 0.5 takes 2 * 0.5 = 1 second.
            var actualFadeTime = targetAlpha > 0 ? (1f - currentAlpha) / targetAlpha * fadeTime : fadeTime * currentAlpha;
            while (time < 1f)
            {
                // Progress advances by the world's unscaled frame time divided by the duration, so
                // it can overshoot 1 on the last frame.
                time += world.Time.UnscaledDeltaTime / actualFadeTime;
                canvas.alpha = Mathf.Lerp(currentAlpha, targetAlpha, curve == null ? time : curve.Evaluate(time));
                yield return null;
            }

            // Make sure it really is visible or not
            canvas.alpha = targetAlpha;
        }

        #region IO
        /// <summary>
        /// Reads the two coordinates as 16-bit integers, y first, then x.
        /// </summary>
        public static GridPosition ReadGridPosition(this BinaryReader reader)
        {
            var y = reader.ReadInt16();
            var x = reader.ReadInt16();
            return new GridPosition(y, x);
        }

        public static void Write(this BinaryWriter writer, GridPosition position)
        {
            writer.Write(position.X);
            writer.Write(position.Y);
        }

        /// <summary>
        /// Reads four 32-bit floats in r, g, b, a order, matching Write(Color).
        /// </summary>
        public static Color ReadColor(this BinaryReader reader)
        {
            var r = reader.ReadSingle();
            var g = reader.ReadSingle();
            var b = reader.ReadSingle();
            var a = reader.ReadSingle();
            return new Color(r, g, b, a);
        }

        public static void Write(this BinaryWriter writer, Color color)
        {
            writer.Write(color.r);
            writer.Write(color.g);
            writer.Write(color.b);
            writer.Write(color.a);
        }

        /// <summary>
        /// Reads four floats in x, y, z, w order, matching Write(Quaternion).
        /// </summary>
        public static Quaternion ReadQuaternion(this BinaryReader reader)
        {
            var x = reader.ReadSingle();
            var y = reader.ReadSingle();
            var z = reader.ReadSingle();
            var w = reader.ReadSingle();
            return new Quaternion(x, y, z, w);
        }

        public static void Write(this BinaryWriter writer, Quaternion quaternion)
        {
            writer.Write(quaternion.x);
            writer.Write(quaternion.y);
            writer.Write(quaternion.z);
            writer.Write(quaternion.w);
        }

        /// <summary>
        /// Reads a presence flag, followed by a 16-bit ID only if the flag is true. It returns the
        /// flag and leaves id at -1 when no setting was stored.
        /// </summary>
        public static bool ReadSettingID(this BinaryReader reader, out short id)
        {
            id = -1;
            var hasSetting = reader.ReadBoolean();
            if (hasSetting)
            {
                id = reader.ReadInt16();
            }

            return hasSetting;
        }

        public static void WriteSettingID(this BinaryWriter writer, ScriptableObjectGUID setting)
        {
            // The flag is always written so the reader knows whether an ID follows; a null setting
            // writes only false.
            writer.Write(setting != null);
            if (setting != null)
                writer.Write(setting.ID);
        }
        #endregion
    }
}

[Serializable]
public enum ENumberComparisonType
{
    NotEqual,
    Equal,
    GreaterThan,
    SmallerThan,
    EqualOrGreaterThan,
    EqualOrSmallerThan
}

public enum JobType
{
    None,
    Employment,
    PlantCollection,
    StoreResourceStacks,
    FetchResource,
    EmptyOutputSlots,
    Contract,
    FetchConstructionResource,
    CollectPlantFromConstructionSite,
    MoveStacksFromConstructionSite
};

/// <summary>
/// Each function is its own bit, so a building can combine several with bitwise OR. Bits 14, 15, 17
/// and 18 are not assigned.
/// </summary>
[Flags]
public enum BuildingFunction : uint
{
    None = 0,
    Collection = 1 << 0,
    Plantation = 1 << 1,
    Production = 1 << 2,
    Storage = 1 << 3,
    AnimalMissionGiver = 1 << 4,
    Housing = 1 << 5,
    Service = 1 << 6,
    HornTower = 1 << 7,
    Scout = 1 << 8,
    Road = 1 << 9,
    Scavenging = 1 << 10,
    Gathering = 1 << 11,
    Mining = 1 << 12,
    Research = 1 << 13,
    ClimateControl = 1 << 16,
    Infectable = 1 << 19,
    WorkerManagement = 1 << 20,
};

public enum AnimationType : byte
{
    Idle,
    Walk,
    Carrying,
    Build,
    Collect,
    CollectWood,
    CollectStone,
    Eat,
    Death
}

public enum OccupantType : byte
{
    None,
    Plant,
    Building,
    ResourceStack,
    Parasite
}

public enum BuildingCategory : ushort
{
    None,
    Village,
    Storage,
    Food,
    RawResources,
    RefinedResources,
    OnbuFood,
    OnbuInteraction,
    Poison,
    Exploration,

    /// <summary>
    /// Sentinel after the real categories; its value (10) equals the number of entries before it.
    /// </summary>
    LASTENTRY
};

public interface ITutorialObjective
{
    bool WasFulfilled(World world);
    bool WasFailed(World world);

    /// <summary>
    /// The objective that should be displayed to the player
    /// </summary>
    string GetObjectiveText(World world);

    /// <summary>
    /// The progress amount that should be visible to the player
    /// </summary>
    string GetAmountText(World world);
}

public interface IRequirement
{
    bool IsFullfilled(World world);
}

[Serializable]
public enum ESpeechBubbleType : byte
{
    None,
    Hungry,
    Starving,
    Homeless,
    Poisoned,
    Happy,
    Idle,
    HousingQuality,
    FoodQuality,
    FoodVariety,
    BadlyPoisoned
}

[Serializable]
public enum EPopupType
{
    DeadOnbu,
    GameEndPanel
}

public interface ICustomBehaviour
{
    void OnUpdate(World world, FieldOccupant occupant);

    void OnStateChange(World world, FieldOccupant occupant, FieldOccupantState currentState,
        FieldOccupantState newState);
}

[Serializable]
public enum ELogSeverity : byte
{
    Normal,
    Warning
}

[Serializable]
public enum EGlobalEventType
{
    BiomeEvent,
    GlobalEvent,
    ScavengingMission,
    AnimalMission,
    ScavengingMissionDecisionOutcome
}


[Serializable]
public enum ELogCategory : byte
{
    Village,
    Onbu,
    Events,
    EventsPoison,
    Buildings,
    Scavenging
}

[Serializable]
public struct AnimalStatResources
{
    public bool Enabled;
    public AnimalStatResource[] StatResources;
    public List<AnimalMovementState> ConditionStates;
    /// <summary>
    /// Limits the inspector field to a slider between 0 and 1.
    /// </summary>
    [Range(0, 1f)]
    public float NeededConsumationForTrigger;
    public GlobalEventSetting EventOnConsumation;
}

[Serializable]
public struct EarthQuakeEffect
{
    public bool Enabled;
    public float Delay;
    public AnimalRegionType Region;
    public AnimalQuakeType Type;

    public bool CustomIntensity;
    public int Intensity;
}

[Serializable]
public struct AnimalStatChanges
{
    public bool Enabled;
    public List<AnimalStatChangeSetting> Changes;
}

[Serializable]
public struct OccupantSpawnSetting
{
    public bool PreSpawnEffect;
    public GameObject EffectPrefab;
    public float EffectDuration;
    public RangeInt Count;
    public Range SpawnDelay;
    public AnimalRegionType Region;
    public OccupantSettings Occupant;
}

[Serializable]
public struct Housing
{
    public byte Positions;
    public byte ResidentCount;
    /// <summary>
    /// A fixed inline buffer of 32 ushort values, so the residents are stored inside the struct
    /// rather than in a separate array. Indexing it requires unsafe code.
    /// </summary>
    public unsafe fixed ushort Residents[32];
    public int CalculatedQuality;
}

[Serializable]
public struct IndexOfCount
{
    public byte Index;
    public byte Max;
}

public enum EntityType : byte
{
    None,
    FieldOccupant,
    Worker,
    /// <summary>
    /// Sentinel whose value (3) counts the entity types before it.
    /// </summary>
    Count
}

public enum NeedType : int
{
    FoodQuality,
    FoodVariety,
    HousingQuality,
    /// <summary>
    /// Sentinel whose value (3) counts the need types before it.
    /// </summary>
    LASTENTRY
}

[Serializable]
public enum EWorkerDeathReason : byte
{
    None,
    Starved,
    Poisoned
}

public enum EmploymentType : byte
{
    Employee,
    Contractor,
    Automated
}

public enum FieldOccupantState : byte
{
    MaterialGather,
    Construction,
    Complete,
    Deconstruction,
    Destroyed,
    Delete,
    CleanConstructionSite,
    Damaged
}

[Serializable]
public enum AnimalMovementState : byte
{
    None,
    Resting,
    Walking,
    Running,
    Sleeping,
    Eating,
    StandingStill,
    Dead,
    Shaking
}

[Serializable]
public enum AnimalQuakeType : byte
{
    None,
    Sneeze,
    ShakeLowTrust,
    ShakeBiome
}

public enum ErrorMessage : byte
{
    /// <summary>
    /// Explicit numbers pin each message's value, so reordering the entries does not change them.
    /// </summary>
    None = 0,
    Disabled = 1,
    NoWorker = 2,
    NotEnoughWorkers = 3,
    NoResourceAvailable = 4,
    NoSpaceForPlanting = 5,
    StorageFull = 6,
    NothingToCollect = 7,
    NoPlotAssigned = 8,
    NoToolsAvailable = 9,
    NoResearchSelected = 10,
    MarkedForDeconstruction = 11,
    WorkerPoisoned = 12,
    WorkerOnMission = 13,
    LowProductivity = 14,
    MissingResources = 15,
    WorkerBadlyPoisoned = 16
}

public enum ErrorType : byte
{
    Warning = 0,
    Error = 1,
    Disabled = 2
}

[Serializable]
public struct ErrorIconSet
{
    public ErrorType Type;
    public TranslationTerm Tooltip;
    public SpriteData FlagIcon;
    public SpriteData UiIcon;
}

public struct OccupantSprite
{
    public Vector4 UVRect;
    public Vector3 Scale;
    public Vector3 Pivot;
    public Vector3 FlippedPivot;
    public Vector3 Offset;
    public SpriteCondition Condition;
    public SpriteCondition ConditionMask;
    public byte FrameCount;
    public byte FramesPerSecond;
    public byte TextureIndex;
    public bool Flat;
    public float FlatYOffset;
    public bool IgnoreScale;
    public bool Selectable;
    public bool HoverOutline;
    public bool IsRoadTileSet;
    public bool IsForSelectionOnly;
    public bool LastSprite;
    public bool UseWorkerShader;
}

public enum GlossaryCategoryType
{
    Basic,
    Biomes,
    Buildings,
    Food,
    Mechanics,
    Onbu,
    Workers,
};

[Serializable]
public struct OverrideMusic
{
    public bool Enabled;
    public MusicSetting MusicLoop;
}

[Serializable]
public struct OverrideEnvironmentMusic
{
    public bool Enabled;
    public MusicSetting EnvironmentLoop;
}

[Serializable]
public struct MusicLayer
{
    public AudioClip Clip;
    public UnityEngine.Audio.AudioMixerGroup Group;
    public float Volume;
}

[Serializable]
public struct ChatMessage
{
    public string Message;
    public string Nickname;
}

[Serializable]
public struct MovableOneTimeEvent
{
    public bool Enabled;
    public float SecondsOnRoad;
    public bool ScaleInAndOut;
}

[Serializable]
public struct MovableLoopEvent
{
    public bool Enabled;
    public AnimationCurve MoveOverTimeFunction;
    public float TotalLoopTime;
    public float DistanceOnMap;
}

public struct DebugData
{
    public bool NoVillagerUpkeep;
    public bool NoAnimalUpkeep;
    public bool NoBiomeProgression;
    public bool DestoryEntities;
    public bool FreeBuilding;
    public bool HideInteractions;
    public bool UnlockTimeScale;
    public Dictionary<KeyCode, string> Commands;
    public bool NoResearchCost;
    public bool AllowCheatKeys;
    public bool DebugTemperatureSet;
    public TemperatureType DebugTemperature;
    public bool DebugHumiditySet;
    public HumidityType DebugHumidity;
    public bool DebugPoisonSet;
    public PoisonType DebugPoison;
}

public enum HumidityType
{
    Arid,
    Dry,
    Normal,
    Humid,
    Damp,
    /// <summary>
    /// Sentinel whose value (5) counts the humidity levels before it.
    /// </summary>
    Count
}

[Serializable]
public enum EAnimalInteractionCategory
{
    HornTower,
    AnimalDoctor,
    AnimalFeeder,
    PestControl,
    Festival,
    FeedingPump,
    Injector
}

[Serializable]
public enum CameraMode
{
    Strategy,
    Animal,
    Overview
}

[Serializable]
public enum InteractionMode
{
    Standard,
    PlaceBuilding,
    Cheat_PlaceWorker,
    Cheat_PaintGround,
    PlaceRoad,
    CollectionTool,
    DestructionTool,
    PlacePlot,
    CancelTool,
    Priority,
    UI
}

[Serializable]
public struct ChangeKnowledge
{
    public bool Enabled;
    public RangeInt KnowledgeAmount;
}

public enum AnimalRegionType
{
    FullAnimal,
    Head,
    Tail,
    Sides,
    Spine,
    Heart,
    Stomach,
    Gallbladder
}

public struct AnimalRegion
{
    /// <summary>
    /// A two-dimensional true/false grid alongside an explicit list of positions for the region.
    /// </summary>
    public bool[,] Mask;
    public GridPosition[] Positions;
}

[Serializable]
public enum OnbuBodypartLocation
{
    NoseTip,
    Head,
    Tail
}

[Serializable]
public struct GameObjectSpawnSettings
{
    public GameObject GameObject;
    public bool ParentedToOnbu;
    public bool DestroyBackgroundObjectsInRadius;
    public Vector3 DestroyCenterOffset;
    public float DestroyRadius;
}

/// <summary>
/// The non-zero values are separate bits, so several conditions can be combined by OR, and 0 means
/// none is active.
/// </summary>
public enum ECustomCondition : uint
{
    NoCustomConditionActive = 0,
    TreeChopping = 1 << 0,
    HornBlow = 1 << 1,
    CatapultThrow = 1 << 2,
    MissionInProgress = 1 << 3
}

[Serializable]
public enum EMapTileType
{
    Normal,
    WayPoint,
    ScavengingLocation,
    Event,
    Decoration
}

[Serializable]
public enum EBugCategory
{
    Bug,
    PerformanceIssue,
    GraphicGlitch,
    Feedback
}

[Serializable]
public struct ApplyStatusEffectSetting
{
    public StatusEffectSetting Effect;
}

[Serializable]
public struct ApplyStatusEffects
{
    public bool Enabled;
    public List<ApplyStatusEffectSetting> Effects;
}

public interface ISavefileList
{
    SaveFileInformation SelectedSave { get; }
    void SetSelectedSave(RectTransform itemTransform, SaveFileInformation save, bool scrollIntoView = false);
}

public enum ControlPath
{
    None,
    ButtonSouth,
    ButtonNorth,
    ButtonEast,
    ButtonWest,
    StartButton,
    SelectButton,
    LeftTrigger,
    RightTrigger,
    LeftShoulder,
    RightShoulder,
    Dpad,
    Up,
    Down,
    Left,
    Right,
    LeftStick,
    RightStick,
    LeftStickPress,
    RightStickPress
}

public enum InputDeviceType
{
    None,
    KeyboardMouse,
    Gamepad
}
