/*
 * Defines global events as assets that hold an EventConfiguration of optional effects, each turned
 * on by its Enabled flag. GenerateData rolls all random amounts from a seed into an
 * EventConfigurationData. That result stores a copy of the configuration, so
 * GetLocalizationParameters can build placeholder values that match the rolled amounts. With the
 * same seed and configuration, the draws repeat in the same order and give the same amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Settings.Global;
using Libraries.Animal;
using Libraries.Animal.Behaviour;
using ScriptableObjectDropdown;
using UnityEngine;
using Assets.Scripts.Gameplay.GlobalEvents;
using Assets.Scripts.Gameplay.Notification;

[Serializable]
[CreateAssetMenu(menuName = "ScriptableObjects/Events/Global event")]
public class GlobalEventSetting : ScriptableObjectGUID
{
    public EventConfiguration Configuration;
}

[Serializable]
public struct EventConfiguration
{
    public DecidableEvent Decision;
    public ShowPopup ShowPopup;
    public ShowNotification ShowNotification;
    public EarthQuakeEffect EarthQuake;
    public ApplyStatusEffects ApplyStatusEffects;
    public RemoveStatusEffects RemoveStatusEffects;
    public SpawnWorkersEffect SpawnWorkers;
    public SpawnOccupantsEffect SpawnOccupants;
    public ChangeResource ReceiveResources;
    public ChangeKnowledge ReceiveKnowledge;
    public AffectWorker AffectWorkers;
    public ChangeResource LoseResources;
    public ChangeKnowledge LoseKnowledge;
    public TriggerEvents TriggerEvents;
    public AnimalStatChanges AnimalStatChange;

    /// <summary>
    /// Assigning this stores a struct copy, but the lists and class-typed effects inside it are
    /// still shared references.
    /// </summary>
    public EventConfigurationData GenerateData(int seed)
    {
        // Draws happen in a fixed order: received knowledge, lost knowledge, the three worker
        // counts, worker affect, received resources, then lost resources. Disabled effects make no
        // calls on rand, so enabling one can change the values later effects get from the same
        // seed.
        System.Random rand = new System.Random(seed);

        EventConfigurationData data = new EventConfigurationData();
        data.Settings = this;

        if (ReceiveKnowledge.Enabled)
        {
            data.ReceivedKnowledgeAmount = ReceiveKnowledge.KnowledgeAmount.Random(rand);
        }

        if (LoseKnowledge.Enabled)
        {
            data.LostKnowledgeAmount = LoseKnowledge.KnowledgeAmount.Random(rand);
        }

        if (SpawnWorkers.Enabled)
        {
            data.HealthyWorkerSpawnAmount = SpawnWorkers.HealthyCount.Random(rand);
            data.HungryWorkerSpawnAmount = SpawnWorkers.HungryCount.Random(rand);
            data.PoisonedWorkerSpawnAmount = SpawnWorkers.PoisonedCount.Random(rand);
        }

        if (AffectWorkers.Enabled)
        {
            data.WorkerAffectAmount = AffectWorkers.Amount.Random(rand);
        }
        
        if (ReceiveResources.Enabled)
        {
            // The amount lists are created only for enabled effects and otherwise stay null. Entry
            // i matches Resources[i].
            data.AddedResourceAmounts = new List<int>();
            foreach (var resource in ReceiveResources.Resources)
            {
                data.AddedResourceAmounts.Add(resource.GetAmount(rand));
            }
        }
        
        if (LoseResources.Enabled)
        {
            data.LostResourceAmounts = new List<int>();
            foreach (var resource in LoseResources.Resources)
            {
                data.LostResourceAmounts.Add(resource.GetAmount(rand));
            }
        }

        return data;
    }
}

[Serializable]
public struct EventConfigurationData
{
    public EventConfiguration Settings;
    public List<int> AddedResourceAmounts;
    public List<int> LostResourceAmounts;
    public int HealthyWorkerSpawnAmount;
    public int HungryWorkerSpawnAmount;
    public int PoisonedWorkerSpawnAmount;
    public int WorkerAffectAmount;
    public int ReceivedKnowledgeAmount;
    public int LostKnowledgeAmount;

    /// <summary>
    /// Reads the Enabled flags from the stored copy. For data made by GenerateData, those are the
    /// flags it saw, so each amount list exists when its loop runs.
    /// </summary>
    public Dictionary<string, string> GetLocalizationParameters()
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        
        if (this.Settings.ReceiveResources.Enabled)
        {
            for (int index = 0; index < AddedResourceAmounts.Count; index++)
            {
                int amount = AddedResourceAmounts[index];
                // Looks up the name by the same index; at generation time there was one amount per
                // resource entry.
                string name = Settings.ReceiveResources.Resources[index].GetName();
                // Keys carry the index as a suffix, such as ReceivedResourceAmount_0 and
                // ReceivedResourceName_0, so each resource gets its own pair of entries.
                dict.Add("ReceivedResourceAmount_" + index, amount.ToString());
                dict.Add("ReceivedResourceName_" + index, name);
            }
        }
        if (this.Settings.LoseResources.Enabled)
        {
            for (int index = 0; index < LostResourceAmounts.Count; index++)
            {
                int amount = LostResourceAmounts[index];
                string name = Settings.LoseResources.Resources[index].GetName();
                dict.Add("LostResourceAmount_" + index, amount.ToString());
                dict.Add("LostResourceName_" + index, name);
            }
        }
        
        if (this.Settings.ReceiveKnowledge.Enabled)
        {
            dict.Add("ReceivedKnowledgeAmount", ReceivedKnowledgeAmount.ToString());
        }

        if (this.Settings.LoseKnowledge.Enabled)
        {
            dict.Add("LostKnowledgeAmount", LostKnowledgeAmount.ToString());
        }
        
        if (this.Settings.SpawnWorkers.Enabled)
        {
            dict.Add("HealthyWorkerSpawnAmount", HealthyWorkerSpawnAmount.ToString());
            dict.Add("HungryWorkerSpawnAmount", HungryWorkerSpawnAmount.ToString());
            dict.Add("PoisonedWorkerSpawnAmount", PoisonedWorkerSpawnAmount.ToString());
            // Sum of the three rolled counts. Example: 2, 1 and 0 give "3".
            dict.Add("TotalWorkerSpawnAmount", (HealthyWorkerSpawnAmount + HungryWorkerSpawnAmount + PoisonedWorkerSpawnAmount).ToString());
        }

        if (this.Settings.AffectWorkers.Enabled)
        {
            // The key includes the enum member name, such as "WorkerAffect_Poison".
            dict.Add("WorkerAffect_" + this.Settings.AffectWorkers.Effect.ToString(), WorkerAffectAmount.ToString());
        }

        return dict;
    }
}

/// <summary>
/// Used both for resources received and for resources lost, so one validation rule covers both.
/// </summary>
[Serializable]
public struct ChangeResource
{
    public bool Enabled;
    public List<RandomResourceAmount> Resources;

    /// <summary>
    /// Only an enabled effect needs a non-empty Resources list; a disabled one always passes.
    /// </summary>
    public bool Validate(WorkerSetting worker, ref string message)
    {
        if (Enabled)
        {
            if(Resources == null || Resources.Count <= 0)
            {
                message = "Resources required";
                return false;
            }
        }
        return true;
    }

}
