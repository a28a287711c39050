/*
 * Tracks the status effects active on a holder and writes them to or reads them from a binary save
 * stream. Save writes a count, then each effect's setting ID, start time, amount, start distance
 * and start event. Load reads those fields back in the same order and appends to the list that
 * PreLoadInit creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

[Serializable]
public class StatusEffects {
    public List<StatusEffect> ActiveEffects;

    public void Save(BinaryWriter writer) {
        // The count comes first so Load knows how many records follow.
        writer.Write(ActiveEffects.Count);
        foreach (StatusEffect statusEffect in ActiveEffects) {
            writer.Write(statusEffect.Setting.ID);
            writer.Write(statusEffect.StartTime);
            writer.Write(statusEffect.Amount);
            writer.Write(statusEffect.StartDistance);
            writer.Write(statusEffect.StartEvent);
        }
    }

    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup) {
        int effectCount = reader.ReadInt32();
        for (int i = 0; i < effectCount; i++) {
            short statusEffectSettingsIndex = indexLookup.StatusEffectSettings.GetNewIndex(reader.ReadInt16());
            double time = 0;
            // Saves before version 103 stored the start time as a float, which is widened to
            // double here.
            if (version < 103) {
                time = reader.ReadSingle();
            }

            if (version >= 103) {
                time = reader.ReadDouble();
            }

            int amount = reader.ReadInt32();
            float distance = reader.ReadSingle();
            short startEvent = indexLookup.BiomeEventSettings.GetNewIndex(reader.ReadInt16());
            // A setting index that no longer maps to a current setting comes back negative. That
            // effect is dropped, but its fields were already read, so the stream stays aligned.
            if (statusEffectSettingsIndex >= 0) {
                ActiveEffects.Add(new StatusEffect {
                    Setting = Game.Settings.StatusEffectSettings[statusEffectSettingsIndex],
                    StartTime = time,
                    Amount = amount,
                    StartDistance = distance,
                    StartEvent = startEvent
                });
            }
        }
    }

    public void PreLoadInit() {
        ActiveEffects = new List<StatusEffect>();
    }

    public StatusEffect GetStatusEffect(StatusEffectSetting effectSetting) {
        // Returns the first effect with that setting, or null if there is none.
        return ActiveEffects.FirstOrDefault(e => e.Setting == effectSetting);
    }

    public void AddStatusEffect(StatusEffect effect) {
        // Compares by reference, so a different instance with the same setting is still added.
        if (ActiveEffects.Any(i => i == effect)) {
            return;
        }

        ActiveEffects.Add(effect);
    }

    public void RemoveStatusEffect(StatusEffect effect) {
        if (effect != null) {
            ActiveEffects.Remove(effect);
        }
    }
}

[Serializable]
public class StatusEffect {
    public StatusEffectSetting Setting;
    public double StartTime;
    public float StartDistance;
    public short StartEvent;
    public int Amount;
}
