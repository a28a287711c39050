using UnityEngine;

/// <summary>
/// An always-active sound of an occupant, placed at the occupant (spawned by FieldOccupantSystem).
/// </summary>
public class OccupantSoundEffect : MonoBehaviour
{
    public FieldOccupantID OccupantId;
    public OccupantSoundEffectSetting Setting;

    public void Init(FieldOccupant occupant, OccupantSoundEffectSetting setting)
    {
        OccupantId = occupant.ID;
        Setting = setting;
        transform.position = WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition());
    }
}
