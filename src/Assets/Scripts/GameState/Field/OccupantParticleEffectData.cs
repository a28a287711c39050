/*
 * Drives one particle effect for a field occupant from the occupant's sprite state. The effect is
 * taken from the pool while a masked sprite condition holds and returned when the condition stops
 * holding. HasPlayed stops an effect from being spawned again on every update. Init must run
 * before UpdateEffect because it builds the condition and mask.
 */
using System;
using Lean.Pool;
using UnityEngine;

[Serializable]
public class OccupantParticleEffectData
{
    public OccupantParticleEffect SpawnedEffect;
    public OccupantParticleEffectSetting Setting;
    public SpriteCondition Mask;
    public SpriteCondition Condition;
    public bool HasPlayed;

    public void Init(OccupantParticleEffectSetting setting, FieldOccupant occupant)
    {
        Setting = setting;

        Mask = SpriteCondition.CreateConditionTypeMask(Setting.ConditionSetting);
        Condition = SpriteCondition.CreateState(Setting.ConditionSetting);
        Condition.ApplyMask(Mask);

        // A one-shot effect on an occupant that is already complete is marked as played, so it
        // doesn't fire during setup.
        if (Setting.OneShot && occupant.State == FieldOccupantState.Complete)
        {
            HasPlayed = true;
        }
    }

    public void UpdateEffect(World world, FieldOccupant occupant)
    {
        bool shouldPlay = this.ShouldPlay(occupant);

        if (shouldPlay && !HasPlayed)
        {
            Spawn(occupant);
            // A one-shot effect is despawned at once. Despawn doesn't stop its system, so LeanPool
            // takes it back only after DestroyDelay, which lets the burst keep playing until then.
            if (Setting.OneShot)
            {
                Despawn();
            }

            HasPlayed = true;
        }
        else if(!shouldPlay)
        {
            // Clearing HasPlayed lets the effect spawn again the next time the condition holds.
            Despawn();
            HasPlayed = false;
        }
    }
    
    public unsafe bool ShouldPlay(FieldOccupant occupant)
    {
        return occupant.Hot->SpriteState.IsValid(Condition, Mask);
    }

    public void Spawn(FieldOccupant occupant)
    {
        SpawnedEffect = LeanPool.Spawn(Setting.Effect);
        SpawnedEffect.Init(Setting.Position, occupant);
    }

    public void Despawn()
    {
        if (SpawnedEffect != null)
        {
            if (!Setting.OneShot)
            {
                SpawnedEffect.System.Stop();
            }
            LeanPool.Despawn(SpawnedEffect, SpawnedEffect.DestroyDelay);
            SpawnedEffect = null;
        }
    }
}
