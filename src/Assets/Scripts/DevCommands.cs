/*
 * Developer console commands for live tuning and testing of a running game, mostly through the
 * static Game.Data and Game.Settings state. Many commands only set flags on Game.Data.DebugData
 * for other systems to read, while others change Game.Data.World directly or act on
 * world.Input.SelectedEntity. String arguments are matched against setting names with spaces
 * removed, in the same form that the matching Get*Names method returns. Init must run before
 * Update or RegisterCommand, because it creates the key-binding dictionary that both of them use.
 * Update then turns registered keys into console commands whenever cheat keys are allowed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.HelperStructs;
using TalraDor.Linq;
using TalraDor.Localization;
using QFSW.QC;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Utilities;
using Assets.Scripts.Gameplay.Events;
using Assets.Scripts.Gameplay.Plants;
using Assets.Scripts.Settings;

[Command]
public static class DevCommands {
    /// <summary>
    /// Guards Init so the dictionary is created only once, because a second call would replace it
    /// and discard every key binding made so far.
    /// </summary>
    private static bool _isInitialized = false;

    public static void Init()
    {
        if (_isInitialized)
        {
            return;
        }
        // Update and RegisterCommand both dereference this dictionary, so they must not run before
        // Init.
        Game.Data.DebugData.Commands = new Dictionary<KeyCode, string>();
        _isInitialized = true;
    }

    public static void Update(World world) {
        DebugData data = Game.Data.DebugData;
        // Key bindings and the screenshot key are both ignored until AllowCheatKeys is set, for
        // example by RecordingMode or DevMode.
        if (data.AllowCheatKeys == false) {
            return;
        }

        // Key commands
        foreach (KeyValuePair<KeyCode, string> kvp in data.Commands) {
            // Every bound key pressed this frame fires its own command, so two keys pressed on the
            // same frame run two commands.
            if (Input.GetKeyDown(kvp.Key)) {
                Game.SceneReferences.Console.InvokeCommand(kvp.Value);
            }
        }
        // Screenshot
        if (Input.GetKeyDown(KeyCode.Home)) {
            // Numbering starts at 1 and stops at the first missing file. With Screenshot1.png and
            // Screenshot2.png present, the capture is saved as Screenshot3.png. If only
            // Screenshot2.png exists, the gap is filled with Screenshot1.png.
            int screenShotNr = 1;
            for (; File.Exists(Path.Combine(Application.persistentDataPath, "Screenshot" + screenShotNr + ".png"));) {
                screenShotNr++;
            }
            // Unity's supersize argument of 4 makes the saved image four times the screen
            // resolution in each dimension.
            ScreenCapture.CaptureScreenshot(Path.Combine(Application.persistentDataPath, "Screenshot" + screenShotNr + ".png"), 4);
        }
    }

    public static void StartPoll(string title, string option1, string option2) {
        // Shows the two given options as a list in the poll popup for the current world.
        Game.SceneReferences.UIRoot.TwitchPollPopup.Show(Game.Data.World, title, new List<string> { option1, option2}, 30, (yes, newName) => {
            
        });
    }

    public static void ShowFPSWindow()
    {
        FpsDebugInfo.Show();
    }

    public static void ResetAnimalRegions() {
        // Rebuilds the animal regions of the current world from scratch.
        World.InitAnimalRegions(Game.Data.World);
    }

    public static void AnimalSleep() {
        // Trigger names like this one must match parameters on the animal's Animator controller
        // for the animation to play.
        Game.SceneReferences.AnimalAnimator.SetTrigger("Sleep");
    }

    public static void AnimalWakeUp() {
        Game.SceneReferences.AnimalAnimator.SetTrigger("WakeUp");
    }

    public static void AnimalCall() {
        Game.SceneReferences.AnimalAnimator.SetTrigger("Call");
    }

    public static void AnimalRefuse() {
        Game.SceneReferences.AnimalAnimator.SetTrigger("Refuse");
    }

    public static void AnimalHappy() {
        Game.SceneReferences.AnimalAnimator.SetTrigger("Happy");
    }

    public static void Sneeze()
    {
        AnimalSystem.InitiateQuake(Game.Data.World, AnimalQuakeType.Sneeze);
    }

    public static void Shake()
    {
        AnimalSystem.InitiateQuake(Game.Data.World, AnimalQuakeType.ShakeLowTrust);
    }

    public static void TriggerQuake(int intensity) {
        // Shakes the full animal with the given intensity; the boolean arguments are passed by
        // position, so their order must match InitiateQuake's signature.
        AnimalSystem.InitiateQuake(Game.Data.World, AnimalQuakeType.ShakeBiome, AnimalRegionType.FullAnimal, false, false, intensity, false);
    }

    public static void AnimalCatchFood() {
        Game.SceneReferences.AnimalAnimator.SetTrigger("CatchFood");
    }

    public static void AnimalWalk() {
        // The three locomotion commands drive the same OnbuSpeed float: 0 sits, 1 walks and 2
        // runs.
        Game.SceneReferences.AnimalAnimator.SetFloat("OnbuSpeed", 1f);
    }

    public static void AnimalRun() {
        Game.SceneReferences.AnimalAnimator.SetFloat("OnbuSpeed", 2f);
    }

    public static void AnimalSitting() {
        Game.SceneReferences.AnimalAnimator.SetFloat("OnbuSpeed", 0f);
    }

    public static void AnimalResetHead() {
        // Starts the call state on animator layer 1 at normalized time 0.99, so the layer lands on
        // that clip's final frames rather than replaying it.
        Game.SceneReferences.AnimalAnimator.Play("Call.BigAnimal_Call", 1, 0.99f);
    }
    
    [ArgumentOptions("FollowBalloon")]
    public static void FollowBalloon() {
        World world = Game.Data.World;
        // Takes the first animal world interaction that is an OnbuDoctorBalloon; when there is
        // none, the command does nothing.
        OnbuDoctorBalloon onbuDoctorBalloon = world.Animal.AnimalWorldInteractions.FirstOrDefault(m => m is OnbuDoctorBalloon) as OnbuDoctorBalloon;
        if(onbuDoctorBalloon != null)
            CameraMovementSystem.MoveCameraTowardsTransform(world, new EntityID(EntityType.FieldOccupant, 1), onbuDoctorBalloon.Balloon);
    }
    
    [ArgumentOptions("GetAnimalStatNames")]
    public static void SetAnimalStat(string animalStat, float value) {
        // The First overload with an out parameter returns whether a match was found. Stats are
        // matched by their default translation with spaces removed, the same strings that
        // GetAnimalStatNames offers.
        if (Game.Settings.AnimalStats.First(s => s.Name.GetDefaultTranslation().RemoveSpaces() == animalStat, out AnimalStatSetting stat)) {
            // The stat's ID, cast to int, is the index into the animal's Stats array.
            Game.Data.World.Animal.Stats[(int) stat.ID] = value;
        }
        else {
            Debug.LogError($"animal stat with name {animalStat} not found");
        }
    }

    public static string[] GetAnimalStatNames() {
        return Game.Settings.AnimalStats.Select(s => s.Name.GetDefaultTranslation().RemoveSpaces()).ToArray();
    }

    [ArgumentOptions("GetStatusEffectNames")]
    public static void AddStatusEffect(string statusEffect) {
        // Status effects use the same name matching as SetAnimalStat, and a miss only logs an
        // error.
        if (Game.Settings.StatusEffectSettings.First(s => s.Name.GetDefaultTranslation().RemoveSpaces() == statusEffect, out StatusEffectSetting stat)) {
            StatusEffectSystem.AddStatusEffect(Game.Data.World, stat);
        }
        else {
            Debug.LogError($"status effect with name {statusEffect} not found");
        }
    }

    public static string[] GetStatusEffectNames() {
        return Game.Settings.StatusEffectSettings.Select(s => s.Name.GetDefaultTranslation().RemoveSpaces()).ToArray();
    }
    
    [ArgumentOptions("GetTutorialNames")]
    public static void ShowTutorial(string tutorialName) {
        // This is the standard LINQ First, so an unknown tutorial name throws instead of logging.
        // Tutorials are matched by asset name, not by translation.
        var tutorial = Game.Settings.TutorialSettings.First(t => t.name == tutorialName);
        World world = Game.Data.World;
        Game.SceneReferences.UIRoot.SideInformationHolder.ShowTutorial(Game.Data.World, tutorial, true);
    }

    public static string[] GetTutorialNames() {
        return Game.Settings.TutorialSettings.Select(t => t.name).ToArray();
    }

    [ArgumentOptions("GetResourceNames")]
    public static unsafe void AddResourceToOccupant(string resourceName, byte amount) {
        // Standard LINQ First again, so a resource name that matches nothing throws before any
        // world access.
        var resource = Game.Settings.Resources.First(s => s.Name.GetDefaultTranslation().RemoveSpaces() == resourceName);
        World world = Game.Data.World;
        EntityID selectedEntity = world.Input.SelectedEntity;
        // Resources are only added when the selected entity is a field occupant; otherwise the
        // command silently does nothing.
        if (world.GetFieldOccupant(selectedEntity, out FieldOccupant occupant)) {
            (*world.ResourceSlot(resource.ResourceID, occupant.Position)).AddUnreservedResourcedAndIncreaseCapacityIfNecessary(Game.Data.World, amount);
        }
    }

    public static string[] GetResourceNames() {
        return Game.Settings.Resources.Select(s => s.Name.GetDefaultTranslation().RemoveSpaces()).ToArray();
    }

    public static void DamageBuilding() {
        World world = Game.Data.World;
        EntityID selectedEntity = world.Input.SelectedEntity;
        if (world.GetFieldOccupant(selectedEntity, out FieldOccupant occupant)) {
            FieldOccupantSystem.DamageBuilding(world, occupant, true);
        }
    }

    public static unsafe void FinishWork() {
        World world = Game.Data.World;
        EntityID selectedEntity = world.Input.SelectedEntity;
        if (world.GetFieldOccupant(selectedEntity, out FieldOccupant occupant)) {
            // Cold is a pointer to the occupant's cold data. Only an occupant with active work
            // gets its Required amount cleared to 0.
            if (occupant.Cold->Work.Type != WorkType.None) {
                occupant.Cold->Work.Required = 0;
            }
        }
    }

    [CommandDescription("Reduces cost and construction time to 0")]
    public static void FreeBuilding(bool enable = true)
    {
        Game.Data.DebugData.FreeBuilding = enable;
    }

    public static void ToggleVillagerUpkeep(bool enable = false) {
        // The flag is inverted. Calling with no argument passes false, which sets NoVillagerUpkeep
        // to true and turns upkeep off, while passing true turns upkeep back on. The same
        // inversion applies to the animal-upkeep and biome-progression toggles.
        Game.Data.DebugData.NoVillagerUpkeep = !enable;
    }

    public static void ToggleAnimalUpkeep(bool enable = false) {
        Game.Data.DebugData.NoAnimalUpkeep = !enable;
    }
    
    public static void ToggleBiomeProgression(bool enable = false) {
        Game.Data.DebugData.NoBiomeProgression = !enable;
    }

    public static void DestroyEntities(bool enable = true) {
        // This flag gates DestroySelectedEntity.
        Game.Data.DebugData.DestoryEntities = enable;
    }

    [CommandDescription("Executes multiple commands that are useful for a recording session")]
    public static void RecordingMode(bool enable = true)
    {
        Game.Data.DebugData.AllowCheatKeys = enable;
        // Passes !enable into the inverted toggles, so RecordingMode(true) calls them with false
        // and switches upkeep and biome progression off.
        ToggleAnimalUpkeep(!enable);
        ToggleVillagerUpkeep(!enable);
        ToggleBiomeProgression(!enable);
    }

    [CommandDescription("Executes multiple commands that are useful for a developer")]
    public static void DevMode(bool enable = true)
    {
        Game.Data.DebugData.AllowCheatKeys = enable;
        ToggleAnimalUpkeep(!enable);
        ToggleVillagerUpkeep(!enable);
        FreeBuilding(enable);
        UnlockTimeScale(enable);
        // ResearchAll runs whatever enable is, so DevMode(false) still unlocks all research and
        // does not undo it.
        ResearchAll();
        DestroyEntities(enable);
    }

    public static void NoResearchCost(bool enable = true)
    {
        Game.Data.DebugData.NoResearchCost = enable;
    }

    public static void ResearchAll() {
        World world = Game.Data.World;
        foreach (ResearchSetting researchSetting in Game.Settings.ResearchSettings) {
            // Each research setting is switched on and also marked as hovered.
            world.Research.ToggleResearch(researchSetting.ID, true);
            world.Research.SetHoveredStatus(researchSetting.ID, true);
        }
        // Every entry already present in DiscoveredResources is marked as discovered; no new
        // entries are added.
        foreach (var item in world.DiscoveredResources) {
            item.Value.Discovered = true;
        }
    }

    public static void AddKnowledge(int amount) {
        // A negative amount subtracts knowledge.
        Game.Data.World.Research.KnowledgeAmount += amount;
    }
    
    public static void ToggleUI()
    {
        // When the UI is active, isOn is true and both calls hide. When it is inactive, both calls
        // show. Interactions therefore follow the UI's state, not their own flag.
        var isOn = Game.SceneReferences.UIRoot.gameObject.activeInHierarchy;
        HideUI(isOn);
        HideInteractions(isOn);
    }
    
    [CommandDescription("Hides the entire overlay UI")]
    public static void HideUI(bool hide = true)
    {
        Game.SceneReferences.UIRoot.gameObject.SetActive(!hide);
    }

    [CommandDescription("Hides all ingame interaction graphics")]
    public static void HideInteractions(bool hide = true)
    {
        Game.Data.DebugData.HideInteractions = hide;
    }

    [CommandDescription("Makes game playable at hight speed")]
    public static void UnlockTimeScale(bool enable = true) {
        Game.Data.DebugData.UnlockTimeScale = enable;
    }

    [ArgumentOptions("GetOccupantNames")]
    public static void SpawnOccupant(string name) {
        // Occupants are matched by asset name with spaces removed, not by translation.
        if (Game.Settings.OccupantSettings.First(o => o.name.RemoveSpaces() == name, out OccupantSettings occupant)) {
            World world = Game.Data.World;
            // Input is reset and placement mode entered before the chosen occupant is stored, so
            // the selection is the last thing written.
            world.Input.Reset();
            world.StateManager.ChangeInteractionMode(world, InteractionMode.PlaceBuilding);
            world.Input.SelectedBuildableOccupant = occupant;
        }
        else {
            Debug.LogError($"Couldn't find occupant with name \"{name}\"");
        }
    }

    [ArgumentOptions("GetNotifications")]
    public static void AddNotification(string notificationName) {
        var setting = Game.Settings.NotificationSettings.FirstOrDefault(n => n.name == notificationName);
        if (setting != null) {
            UISystem.ShowNotification(Game.Data.World, setting);
        }
        else {
            Debug.LogError($"Couldn't find notification with name \"{notificationName}\"");
        }
    }

    public static string[] GetNotifications() {
        return Game.Settings.NotificationSettings.Select(n => n.name).ToArray();
    }

    [ArgumentOptions("GetGroundTypeNames")]
    public static void PaintGround(string name, int brushsize) {
        // FirstOrDefault returns null on a miss, which leads to the error branch below.
        var setting = Game.Settings.Fields.FirstOrDefault(f => f.name.RemoveSpaces() == name);
        if (setting != null) {
            var world = Game.Data.World;
            world.Input.Reset();
            world.StateManager.ChangeInteractionMode(world, InteractionMode.Cheat_PaintGround);
            // The field type is stored as the setting's position in Fields; for example, the third
            // entry becomes 2. The byte cast wraps indices above 255.
            world.Input.SelectedFieldType = (byte) System.Array.IndexOf(Game.Settings.Fields, setting);
            // The brush is square, brushsize cells on each side.
            world.Input.PaintBrushSize = new GridPosition(brushsize, brushsize);
        }
        else {
            Debug.LogError($"Couldn't find field type with name \"{name}\"");
        }
    }

    public static string[] GetGroundTypeNames() {
        return Game.Settings.Fields.Select(f => f.name.RemoveSpaces()).ToArray();
    }

    public static string[] GetOccupantNames() {
        return Game.Settings.OccupantSettings.SelectToArray(o => o.name.RemoveSpaces());
    }

    public static string[] GetBiomeNames() {
        return Game.Settings.BiomeSettings.SelectToArray(o => o.name.RemoveSpaces());
    }
    
    [ArgumentOptions("GetTemperatureNames")]
    public static void SetTemperature(string name) {
        // The set flag is raised before parsing. Enum.Parse is case-sensitive and throws on an
        // unknown name, in which case the flag stays true with the previous temperature. The
        // humidity and poison setters follow the same order.
        Game.Data.DebugData.DebugTemperatureSet = true;
        Game.Data.DebugData.DebugTemperature = (TemperatureType) System.Enum.Parse(typeof(TemperatureType), name);
    }

    public static void ResetTemperature() {
        // Only the override flag is cleared; the stored temperature is left as it is.
        Game.Data.DebugData.DebugTemperatureSet = false;
    }

    public static string[] GetTemperatureNames() {
        // Lists enum values 0 through 4; a value in that range with no named member prints as its
        // number.
        var names = new string[5];
        for (int i = 0; i < names.Length; i++) {
            names[i] = ((TemperatureType) i).ToString();
        }
        return names;
    }
    
    [ArgumentOptions("GetHumidityNames")]
    public static void SetHumidity(string name) {
        Game.Data.DebugData.DebugHumiditySet = true;
        Game.Data.DebugData.DebugHumidity = (HumidityType) System.Enum.Parse(typeof(HumidityType), name);
    }

    public static void ResetHumidity() {
        Game.Data.DebugData.DebugHumiditySet = false;
    }

    public static string[] GetHumidityNames() {
        var names = new string[5];
        for (int i = 0; i < names.Length; i++) {
            names[i] = ((HumidityType) i).ToString();
        }
        return names;
    }
    
    [ArgumentOptions("GetPoisonNames")]
    public static void SetPoison(string name) {
        Game.Data.DebugData.DebugPoisonSet = true;
        Game.Data.DebugData.DebugPoison = (PoisonType) System.Enum.Parse(typeof(PoisonType), name);
    }

    public static void ResetPoison() {
        Game.Data.DebugData.DebugPoisonSet = false;
    }

    public static string[] GetPoisonNames() {
        var names = new string[5];
        for (int i = 0; i < names.Length; i++) {
            names[i] = ((PoisonType) i).ToString();
        }
        return names;
    }

    public static void DestroySelectedEntity() {
        // Without DestroyEntities enabled, the command returns silently without logging.
        if (!Game.Data.DebugData.DestoryEntities) {
            return;
        }
        
        World world = Game.Data.World;
        EntityID selectedEntity = world.Input.SelectedEntity;

        // A field occupant is checked first, so a selection that resolves as both is deleted as an
        // occupant.
        if (world.GetFieldOccupant(selectedEntity, out FieldOccupant fieldOccupant)) {
            world.DeleteOccupant(fieldOccupant);
        }
        else if (world.GetWorker(selectedEntity, out Worker worker)) {
            WorkerSystem.KillWorker(world, worker, EWorkerDeathReason.None);
        }
        else {
            Debug.LogWarning("No occupant or worker selected");
        }
    }
    
    public static void PoisonWorker() {
        World world = Game.Data.World;
        EntityID selectedEntity = world.Input.SelectedEntity;

        if (world.GetWorker(selectedEntity, out Worker worker)) {
            // Sets poison exactly to the threshold from the upkeep settings, while
            // PoisonWorkerBadly sets it to 1.
            worker.PoisonLevel = Game.Settings.UpkeepSettings.PoisonThreshold;
        }
        else {
            Debug.LogWarning("No worker selected");
        }
    }
    
    public static void PoisonWorkerBadly() {
        World world = Game.Data.World;
        EntityID selectedEntity = world.Input.SelectedEntity;

        if (world.GetWorker(selectedEntity, out Worker worker)) {
            worker.PoisonLevel = 1f;
        }
        else {
            Debug.LogWarning("No worker selected");
        }
    }
    
    public static void InfectSelectedOccupant() {
        World world = Game.Data.World;
        EntityID selectedEntity = world.Input.SelectedEntity;

        if (world.GetFieldOccupant(selectedEntity, out FieldOccupant fieldOccupant)) {
            // Occupants that are neither plant- nor building-infectable are skipped without a
            // warning; the warning only appears when no occupant is selected.
            if (fieldOccupant.HasFunction(PlantFunction.Infectable) || fieldOccupant.HasFunction(BuildingFunction.Infectable)) {
                FieldOccupantSystem.InfectOccupant(fieldOccupant, world, FieldOccupantID.None);
            }
        }
        else {
            Debug.LogWarning("No occupant selected");
        }
    }

    public static void MakeWorkerHungry() {
        World world = Game.Data.World;
        EntityID selectedEntity = world.Input.SelectedEntity;

        if (world.GetWorker(selectedEntity, out Worker worker)) {
            // Resets the eating time to 0 and clears HasEaten, so the worker counts as not having
            // eaten.
            worker.LastEatingTime = 0;
            worker.HasEaten = false;
        }
        else {
            Debug.LogWarning("No occupant or worker selected");
        }
    }
    
    [ArgumentOptions("GetBiomeNames")]
    public static void SpawnWorkersFromBiome(string biome, int amount) {
        World world = Game.Data.World;
        // All spawn commands use the first worker setting flagged MainWorker.
        if (Game.Settings.Workers.First(w => w.MainWorker, out WorkerSetting workerSetting)) {
            for (int i = 0; i < amount; i++) {
                // UnityEngine.Random places the worker within 5 units of the grid centre; a 100 by
                // 80 grid centres on (50, 40).
                Vector2 position = Random.insideUnitCircle * 5 + new Vector2(world.GridWidth / 2f, world.GridHeight / 2f);
                // The biome lookup runs inside the loop, and a name that matches nothing passes a
                // null biome instead of failing.
                BiomeSetting biomeSetting = Game.Settings.BiomeSettings.FirstOrDefault(b => b.name.RemoveSpaces() == biome);
                world.CreateWorker(workerSetting, position, biomeSetting);
            }
        }
        else {
            Debug.LogError("Couldn't find main worker");
        }
    }

    public static void SpawnWorkers(int amount) {
        World world = Game.Data.World;
        if (Game.Settings.Workers.First(w => w.MainWorker, out WorkerSetting workerSetting)) {
            for (int i = 0; i < amount; i++) {
                Vector2 position = Random.insideUnitCircle * 5 + new Vector2(world.GridWidth / 2f, world.GridHeight / 2f);
                // Spreads a 0 to 1 value across the batch: amount 3 gives 0, 0.5 and 1. A single
                // worker gets null, which also avoids dividing by zero.
                world.CreateWorker(workerSetting, position, null, amount > 1 ? i / (float)(amount - 1) : (float?)null);
            }
        }
        else {
            Debug.LogError("Couldn't find main worker");
        }
    }
    
    [ArgumentOptions("GetResourceNames")]
    public static void PrintGlobalResources(string resourceName) {
        // Standard LINQ First, so an unknown name throws before anything is logged.
        var resource = Game.Settings.Resources.First(s => s.Name.GetDefaultTranslation().RemoveSpaces() == resourceName);
        World world = Game.Data.World;
        Debug.Log(resource.Name);
        // Global resource totals are indexed by the resource's ID.
        Debug.Log("- FreeResourceAmount " + world.GlobalResources[resource.ID].FreeResourceAmount);
        Debug.Log("- FreeStorageAmount " + world.GlobalResources[resource.ID].FreeStorageAmount);
        Debug.Log("- FutureResourceAmount " + world.GlobalResources[resource.ID].FutureResourceAmount);
    }

    [ArgumentOptions("GetResourceNames")]
    public static unsafe void PrintResourceSlotInfo(string resourceName) {
        var resource = Game.Settings.Resources.First(s => s.Name.GetDefaultTranslation().RemoveSpaces() == resourceName);
        World world = Game.Data.World;
        EntityID selectedEntity = world.Input.SelectedEntity;
        if (world.GetFieldOccupant(selectedEntity, out FieldOccupant occupant)) {
            GridPosition pos = occupant.Position;
            // Returns a pointer to the slot at the occupant's position, and the fields below are
            // read through it.
            var resourceSlot = ResourceSystem.GetResourceSlot(world, pos, resource.ResourceID);
            Debug.Log(resource.Name);
            Debug.Log("- Capacity " + resourceSlot->Capacity);
            Debug.Log("- Amount " + resourceSlot->Amount);
            Debug.Log("- Type " + resourceSlot->Type);
            Debug.Log("- Prio " + resourceSlot->Priority);
            Debug.Log("- FreeStorageAmount " + resourceSlot->FreeStorageAmount);
            Debug.Log("- FreeResourceAmount " + resourceSlot->FreeResourceAmount);
            Debug.Log("- Reserved Storage " + resourceSlot->ReservedStorage);
            Debug.Log("- Reserved Amount " + resourceSlot->ReservedResources);
            Debug.Log("- BucketFutureResourceAmount " + resourceSlot->BucketFutureResourceAmount);
            Debug.Log("- BucketResourceAmount " + resourceSlot->BucketResourceAmount);
            Debug.Log("- BucketStorageAmount " + resourceSlot->BucketStorageAmount);
        }
    }

    public static void SpawnWorkerOnPosition(int amount) {
        if (Game.Settings.Workers.First(w => w.MainWorker, out WorkerSetting workerSetting)) {
            World world = Game.Data.World;
            world.Input.Reset();
            // Only stores the amount and worker setting for the placement mode; no workers are
            // created by this call itself.
            world.StateManager.ChangeInteractionMode(world, InteractionMode.Cheat_PlaceWorker);
            world.Input.WorkerAmountToPlace = amount;
            world.Input.SelectedWorkerToPlace = workerSetting;
        }
        else {
            Debug.LogError("Couldn't find main worker");
        }
    }

    public static void DisableCamera(bool disable = true) {
        Game.Data.World.CameraMovement.MovementDisabled = disable;
    }

    public static void DestroyRandomWorker() {
        World world = Game.Data.World;
        // Copies the workers into a new list so shuffling does not reorder the world's collection.
        // The first living worker in the shuffled order is killed, and if none are alive nothing
        // happens.
        List<Worker> workers = world.Workers.Values.ToList();
        workers.Shuffle(new System.Random());
        foreach (Worker worker in workers) {
            if (worker.IsDead == false) {
                WorkerSystem.KillWorker(world, worker, EWorkerDeathReason.None);
                break;
            }
        }
    }

    public static void DestroyWorkers(int count) {
        World world = Game.Data.World;
        for (int i = 0; i < count; i++) {
            // Each call reshuffles and kills at most one worker, so a count above the number of
            // living workers leaves the extra calls with nothing to do.
            DestroyRandomWorker();
        }
    }

    [ArgumentOptions("GetCommandKeyNames")]
    public static void RegisterCommand(string key, string command) {
        // The parse ignores case, so "f5" maps to KeyCode.F5.
        if (System.Enum.TryParse(key, true, out KeyCode result)) {
            RegisterCommand(result, command);
        }
        else {
            Debug.LogWarning("Invalid keyCode");
        }
    }

    public static void RegisterCommand(KeyCode key, string command) {
        Debug.Log($"RegisterCommand {key} {command}");
        // Dictionary.Add throws if the key is already bound, so a key must be bound only once.
        Game.Data.DebugData.Commands.Add(key, command);
    }

    public static string[] GetCommandKeyNames() {
        // Offers every KeyCode name as a candidate for the key argument of RegisterCommand.
        return System.Enum.GetNames(typeof(KeyCode));
    }
}
