using UnityEngine;

/// <summary>
/// The part of an occupant that is read every frame (rendering, iteration filters). Unmanaged: lives in FieldOccupantArray.Hot.
/// </summary>
public struct FieldOccupant_Hot
{
    public FieldOccupantID ID;
    public GridPosition Position;
    public short SettingsId;
    public OccupantType Type;
    public FieldOccupantState State;
    public bool Disabled;
    public bool ShowOutline;
    public Color32 OutlineColor;
    public float Scale;
    public byte RoadIndex;
    public byte LastFunction;
    public ushort Variant;
    public ushort Seed;
    public SpriteCondition SpriteState;

    public OccupantSettings Settings => Game.Settings.OccupantSettings[SettingsId];

    public int SpriteDataIndex => Settings.SpriteDataIndex;

    public bool HasFunction(BuildingFunction function)
    {
        return Type == OccupantType.Building && (Settings.Building.Function & function) == function;
    }
}
