/*
 * One occupant sound: the sprite condition it goes with, whether it loops, and the sound effect
 * asset.
 */
using System;

[Serializable]
public class OccupantSoundEffectSetting
{
    public SpriteConditionSetting ConditionSetting;
    public bool Loop;
    public SoundEffectSetting SoundEffect;
}
