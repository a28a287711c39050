using UnityEngine;

/// <summary>
/// A particle effect shown on an occupant (spawned from the pool by OccupantParticleEffectData).
/// </summary>
public class OccupantParticleEffect : MonoBehaviour
{
    public ParticleSystem System;
    public float DestroyDelay;

    /// <summary>
    /// Places the effect at the occupant's position plus the setting's offset (grid units).
    /// </summary>
    public void Init(Vector2 position, FieldOccupant occupant)
    {
        transform.position = WorldUtil.ToWorldPosition(occupant.Position.ToVector2 + position);
    }
}
