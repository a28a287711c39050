/*
 * One particle effect on an occupant: its sprite condition, a 2D position, the effect itself and
 * whether it fires once.
 */
using System;
using UnityEngine;

[Serializable]
public class OccupantParticleEffectSetting
{
    public SpriteConditionSetting ConditionSetting;
    public Vector2 Position;
    public OccupantParticleEffect Effect;
    public bool OneShot;
}
