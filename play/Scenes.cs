// The two scenes' root objects (Unity keeps them in scene files); the scene filler wires the rest (GUIDE.md "Scenes").
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.Components.StartScreen;
using Assets.Scripts.UI.Components.SettingsDisplay;
using Assets.Scripts.UI.Components.StartScreen;
using Assets.Scripts.UI.Components.SettingsDisplay.Twitch;
using Assets.Scripts.UI.Components.WorldMap;
using QFSW.QC;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scenes
{
    public const string Startscreen = "Scenes/Startscreen";
    public const string Main = "Scenes/Main";

    public static void Register()
    {
        SceneManager.Register(Startscreen, BuildStartscreen);
        SceneManager.Register(Main, BuildMain);
        // Navigators show an action's icon only where the scene gives them one.
        SceneFiller.KeepNull(typeof(TNavigator<>), "LeftActionImage");
        SceneFiller.KeepNull(typeof(TNavigator<>), "RightActionImage");
        // Sliders and choosers change their value with the UI's left/right axis (arrow keys, d-pad).
        SceneFiller.Give(typeof(ValueSlider), "Axis1DAction", "UI/Axis1D");
        SceneFiller.Give(typeof(ValueChooser), "Axis1DInput", "UI/Axis1D");
        SceneFiller.StartInactive(typeof(PopUpComponent));
        SceneFiller.StartInactive(typeof(ErrorPopUp));
        SceneFiller.StartInactive(typeof(BindingPromptPanel));
        SceneFiller.StartInactive(typeof(DemoWelcomeScreen));
        SceneFiller.StartInactive(typeof(InputDialog));
        SceneFiller.StartInactive(typeof(ConfirmationDialog));
        SceneFiller.Prefab(typeof(ConfirmationDialog), dialog => Dialog((ConfirmationDialog)dialog));
    }

    private static void BuildStartscreen()
    {
        GameObject canvas = Canvas("Canvas");
        AddGame(canvas, null, true);
        new GameObject("GameSettings").AddComponent<GameSettings>();
        StartScreenUi ui = canvas.AddComponent<StartScreenUi>();
        // The menu's buttons keep the navigation the scene gives them: a column, where the stick finds the nearest shown one.
        string[] menu = { "ResumeButton", "StartGameButton", "LoadGameButton", "SettingsButton", "CreditsButton", "QuitGameButton" };
        for (int i = 0; i < menu.Length; i++)
        {
            Set(ui, menu[i], PanelButton(canvas, menu[i], 0f, -i, null));
        }
        // A save list's entry is its own button, which the list selects and moves between.
        SavefileListItem save = DataAssets.Get<SavefileListItem>("LoadButtonPrefab");
        save.Button = save.Button ?? save.gameObject.AddComponent<ExposedButton>();
        // The new-game and load panels stand in front of the menu, their rows spanning its height, so that the stick finds
        // their own buttons and never the menu behind; Back answers the Back action (Escape, East).
        StartGamePanel newGame = ui.StartGamePanel = Child(canvas, "StartGamePanel").AddComponent<StartGamePanel>();
        newGame.transform.localPosition = new Vector3(0f, 0f, -10f);
        // Its mode page: the name, the modes in a row below it, and Back, Difficulty and Start in a row at the bottom.
        GameObject modePage = newGame.GameModePanel = Child(newGame.gameObject, "GameModePanel");
        newGame.NameInputField = Child(modePage, "NameInputField").AddComponent<TMP_InputField>();
        newGame.DifficultyModesParent = Child(modePage, "DifficultyModesParent").AddComponent<HorizontalLayoutGroup>().transform;
        newGame.DifficultyModesParent.localPosition = new Vector3(0f, -2.5f, 0f);
        DifficultyModeButton mode = DataAssets.Get<DifficultyModeButton>("ModeButtonPrefab");
        mode.Button = mode.Button ?? Child(mode.gameObject, "Button").AddComponent<ExposedButton>();
        mode.Button.UseSpecificNavigation = true;
        newGame.BackButton = PanelButton(modePage, "BackButton", 0f, -5f, "SettingsView/Back");
        newGame.DifficultyButton = PanelButton(modePage, "DifficultyButton", 1f, -5f, null);
        newGame.StartButton = PanelButton(modePage, "StartButton", 2f, -5f, null);
        // Its difficulty page: the options in a column and its own Back. Shown, it selects its first option, and the mode page
        // shown again its Difficulty button.
        GameObject difficultyPage = newGame.DifficultyPanel = Child(newGame.gameObject, "DifficultyPanel");
        newGame.NoSavesToggle = PanelToggle(difficultyPage, "NoSavesToggle", 0f);
        newGame.NoVillagerDeathToggle = PanelToggle(difficultyPage, "NoVillagerDeathToggle", -1f);
        newGame.NoOnbuDeathToggle = PanelToggle(difficultyPage, "NoOnbuDeathToggle", -2f);
        newGame.DifficultyBackButton = PanelButton(difficultyPage, "DifficultyBackButton", 0f, -5f, "SettingsView/Back");
        difficultyPage.AddComponent<ChangeControllerFocusOnEnable>().Target = newGame.NoSavesToggle.gameObject;
        modePage.AddComponent<ChangeControllerFocusOnEnable>().Target = newGame.DifficultyButton.gameObject;
        // The load panel's list walks its saves; Load (North) and Delete (West) press their buttons, in a row at the bottom.
        LoadGamePanel load = ui.LoadGamePanel = Child(canvas, "LoadGamePanel").AddComponent<LoadGamePanel>();
        load.transform.localPosition = new Vector3(0f, 0f, -10f);
        load.BackButton = PanelButton(load.gameObject, "BackButton", 0f, -5f, "SettingsView/Back");
        load.DeleteButton = PanelButton(load.gameObject, "DeleteButton", 1f, -5f, "UI/Delete");
        load.LoadButton = PanelButton(load.gameObject, "LoadButton", 2f, -5f, "UI/Load");
        // The NDA overlays hold their confirm buttons.
        ui.NdaScreen = Child(canvas, "NdaScreen");
        ui.ConfirmNdaButton = Child(ui.NdaScreen, "ConfirmNdaButton").AddComponent<ExposedButton>();
        ui.StreamerNdaScreen = Child(canvas, "StreamerNdaScreen");
        ui.ConfirmStreamerNdaButton = Child(ui.StreamerNdaScreen, "ConfirmStreamerNdaButton").AddComponent<ExposedButton>();
        // The credits read the backer lists the scene names.
        ui.CreditsPanel = Child(canvas, "CreditsPanel").AddComponent<BackersPanel>();
        ui.CreditsPanel.Texts = new List<TextAsset> { DataAssets.Get<TextAsset>("credits"), DataAssets.Get<TextAsset>("beta_tester") };
        // The intro video for this platform (a 3-second placeholder clip).
        VideoPanel intro = Child(canvas, "VideoCanvas").AddComponent<VideoPanel>();
        intro.Clips = new[] { new Video(new VideoClip { name = "Intro", length = 3 }, new[] { Application.platform }) };
        SettingsPanel(canvas);
        new GameObject("EventSystem").AddComponent<EventSystem>();
        new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
        MainCamera();
    }

    private static void BuildMain()
    {
        GameObject canvas = Canvas("UIRoot");
        SceneReferences refs = new GameObject("SceneReferences").AddComponent<SceneReferences>();
        AddGame(canvas, refs, false);
        refs.UIRoot = canvas.AddComponent<UIRoot>();
        // UI raycasts run through the canvas's raycaster (popups stop its group blocking them).
        canvas.AddComponent<CanvasGroup>();
        refs.UIRoot.GraphicRaycasters = new[] { canvas.GetComponent<GraphicRaycaster>() };
        // The pause menu (shown by the game) holds the in-game settings panel.
        SettingsPanel(Hidden<PauseMenu>(canvas, "PauseMenu").gameObject);
        // The strategy, animal and world-map UIs are sub-canvases that the camera's zoom fades (and HideHUD hides) through
        // their groups; the tooltip fades in through its own.
        UIRoot root = refs.UIRoot;
        GameObject strategyUi = UiGroup(canvas, "StrategyUi", out root.StrategyUiCanvasGroup, out root.StrategyUiRaycaster);
        GameObject animalUi = UiGroup(canvas, "AnimalUi", out root.AnimalUiCanvasGroup, out root.AnimalUiRaycaster);
        GameObject worldMapUi = UiGroup(canvas, "WorldMapUi", out root.WorldMapUiCanvasGroup, out root.WorldMapUiRaycaster);
        Child(animalUi, "AnimalInteractionDisplay").AddComponent<AnimalInteractionDisplay>();
        Child(worldMapUi, "WorldMapScavengingPartyDisplay").AddComponent<WorldMapScavengingPartyDisplay>();
        // A party button's status text sits in the tooltip that it shows while hovered.
        ScavengingPartyButton partyButton = DataAssets.Get<ScavengingPartyButton>("PartyButtonPrefab");
        partyButton.HoverTooltip = partyButton.HoverTooltip ?? Child(partyButton.gameObject, "HoverTooltip");
        partyButton.TooltipText = partyButton.TooltipText ?? Child(partyButton.HoverTooltip, "TooltipText").AddComponent<TextMeshProUGUI>();
        root.ToolTipCanvas = Child(canvas, "ToolTipCanvas").AddComponent<CanvasGroup>();
        root.ToolTipRoot = (RectTransform)Child(root.ToolTipCanvas.gameObject, "ToolTipRoot").transform;
        // The tooltip's container lays out its text and shortcut in a row.
        root.TooltipContainer = (RectTransform)Child(root.ToolTipRoot.gameObject, "TooltipContainer").transform;
        root.TooltipContainer.gameObject.AddComponent<HorizontalLayoutGroup>();
        root.ToolTip = Child(root.TooltipContainer.gameObject, "ToolTip").AddComponent<TextMeshProUGUI>();
        root.PauseBorder = Child(canvas, "PauseBorder").AddComponent<CanvasGroup>();
        // What the filler cannot guess (GameSettings comes along from the start screen, DontDestroyOnLoad):
        BuildingDisplay buildings = Child(strategyUi, "BuildingDisplay").AddComponent<BuildingDisplay>();
        buildings.CategoryButtonContainer = (RectTransform)Child(buildings.gameObject, "CategoryButtonContainer").transform;
        List<Selectable> categories = new List<Selectable>();
        for (BuildingCategory category = BuildingCategory.Village; category < BuildingCategory.LASTENTRY; category++)
        {
            BuildingCategoryButton categoryButton = Child(buildings.CategoryButtonContainer.gameObject, category + "Button").AddComponent<BuildingCategoryButton>();
            categoryButton.Category = category;
            categoryButton.Button = Child(categoryButton.gameObject, "Button").AddComponent<ExposedButton>();
            categoryButton.Button.gameObject.AddComponent<UITooltip>();
            categories.Add(categoryButton.Button);
        }
        // The category navigator steps through the category buttons (the building navigator is filled by BuildingDisplay).
        buildings.CategoryNavigator = Child(buildings.gameObject, "CategoryNavigator").AddComponent<ExposedButtonListNavigator>();
        buildings.CategoryNavigator.Children = categories;
        // The building buttons' tooltip shows the cost in a grid of its own (as the glossary page does).
        buildings.BuildingToolTip = Child(buildings.gameObject, "BuildingToolTip").AddComponent<BuildingButtonTooltip>();
        buildings.BuildingToolTip.BuildingCostGrid = Child(buildings.BuildingToolTip.gameObject, "BuildingCostGrid").AddComponent<ResourceGrid>();
        // The detail display's resource section and work and production progress have their own grid and bars too.
        DetailDisplay details = Child(canvas, "DetailDisplay").AddComponent<DetailDisplay>();
        details.Resource = Child(details.gameObject, "Resource").AddComponent<ResourceSection>();
        details.Resource.ResourceGrid = Child(details.Resource.gameObject, "ResourceGrid").AddComponent<ResourceGrid>();
        details.WorkProgress = Child(details.gameObject, "WorkProgress").AddComponent<WorkProgressSection>();
        details.WorkProgress.Progress = Child(details.WorkProgress.gameObject, "Progress").AddComponent<ProgressBar>();
        details.Production = Child(details.gameObject, "Production").AddComponent<ProductionSection>();
        details.Production.Progress = Child(details.Production.gameObject, "Progress").AddComponent<ProgressBar>();
        // The ring menu reads the stick (or arrow keys) and leaves on Cancel, in the UI map that stays enabled while it is
        // open as a popup; it starts hidden, as popups do.
        RingMenuDisplay ring = Hidden<RingMenuDisplay>(canvas, "RingMenu");
        ring.NavigationAction = DataAssets.Get<InputActionReference>("UI/Navigate");
        ring.ResetAction = DataAssets.Get<InputActionReference>("UI/Cancel");
        WorldMapLocationDisplay worldMap = Child(worldMapUi, "WorldMapLocationDisplay").AddComponent<WorldMapLocationDisplay>();
        worldMap.GoNorthButton = DirectionButton(worldMap.gameObject, "GoNorthButton", "GoNorth");
        worldMap.GoSouthButton = DirectionButton(worldMap.gameObject, "GoSouthButton", "GoSouth");
        // It and the locations on the map show their own progress bars (as the research window does).
        worldMap.ProgressBar = Child(worldMap.gameObject, "ProgressBar").AddComponent<ProgressBar>();
        WorldMapModelUI locationUi = DataAssets.Get<WorldMapModelUI>("WorldMapLocationUiPrefab");
        locationUi.MissionProgress = locationUi.MissionProgress ?? Child(locationUi.gameObject, "MissionProgress").AddComponent<ProgressBar>();
        // The decision popup fades its canvas group and holds a slot for each answer a decision offers (two in the data).
        GameObject decisionPopup = Hidden<CanvasGroup>(canvas, "DecisionPopup").gameObject;
        ScavengingDecisionDisplay decision = decisionPopup.AddComponent<ScavengingDecisionDisplay>();
        decision.MissionChoicesTransform = Child(decisionPopup, "MissionChoicesTransform").transform;
        decision.DecisionOptions = new[]
        {
            Child(decision.MissionChoicesTransform.gameObject, "FirstAnswer").AddComponent<DecisionOptionUI>(),
            Child(decision.MissionChoicesTransform.gameObject, "SecondAnswer").AddComponent<DecisionOptionUI>()
        };
        // The research tree draws its lines in one layer for each ZOrder of the research lines (0-2).
        root.ResearchWindow = Hidden<ResearchWindow>(canvas, "ResearchWindow");
        GameObject research = root.ResearchWindow.gameObject;
        root.ResearchWindow.LineParents = new[] { Child(research, "Lines0").transform, Child(research, "Lines1").transform, Child(research, "Lines2").transform };
        // Its progress bar sits in the section that it hides while nothing is researched.
        root.ResearchWindow.ResearchProgressSection = Child(research, "ResearchProgressSection").transform;
        root.ResearchWindow.ResearchProgressBar = Child(root.ResearchWindow.ResearchProgressSection.gameObject, "ResearchProgressBar").AddComponent<ProgressBar>();
        // A research item's queue number sits on the badge that shows while it is queued (the item holds its background
        // too, so no item's image is the single Image that the filler gives other objects); its tooltip's knowledge
        // cost, and the warning shown while there is too little, in the row that shows while it costs knowledge, its
        // building cost in a grid of its own.
        ResearchItem researchItem = DataAssets.Get<ResearchItem>("ResearchPrefab");
        researchItem.Tooltip = researchItem.Tooltip ?? Child(researchItem.gameObject, "Tooltip").AddComponent<ResearchItemTooltip>();
        researchItem.Tooltip.KnowledgeCostParent = researchItem.Tooltip.KnowledgeCostParent ?? Child(researchItem.Tooltip.gameObject, "KnowledgeCostParent");
        researchItem.Tooltip.KnowledgeCostLabel = researchItem.Tooltip.KnowledgeCostLabel ?? Child(researchItem.Tooltip.KnowledgeCostParent, "KnowledgeCostLabel").AddComponent<TextMeshProUGUI>();
        if (researchItem.Tooltip.NotEnoughKnowledgeWarning == null)
        {
            researchItem.Tooltip.NotEnoughKnowledgeWarning = Child(researchItem.Tooltip.KnowledgeCostParent, "NotEnoughKnowledgeWarning");
            Child(researchItem.Tooltip.NotEnoughKnowledgeWarning, "WarningLabel").AddComponent<TextMeshProUGUI>().text = "Research/_Common/NotEnoughKnowledge".ToLocalized();
        }
        researchItem.Tooltip.BuildingCostGrid = researchItem.Tooltip.BuildingCostGrid ?? Child(researchItem.Tooltip.gameObject, "BuildingCostGrid").AddComponent<ResourceGrid>();
        researchItem.BackgroundImage = researchItem.BackgroundImage ?? Child(researchItem.gameObject, "BackgroundImage").AddComponent<Image>();
        researchItem.FutureResearchOrder = researchItem.FutureResearchOrder ?? Child(researchItem.gameObject, "FutureResearchOrder").AddComponent<Image>();
        researchItem.ResearchOrder = researchItem.ResearchOrder ?? Child(researchItem.FutureResearchOrder.gameObject, "ResearchOrder").AddComponent<TextMeshProUGUI>();
        // Its knowledge cost and icon, and those of a choice in the new-research popup, sit in the parents shown while it
        // costs knowledge.
        researchItem.KnowledgeIconParent = researchItem.KnowledgeIconParent ?? Child(researchItem.gameObject, "KnowledgeIconParent");
        researchItem.ResearchKnowledge = researchItem.ResearchKnowledge ?? Child(researchItem.KnowledgeIconParent, "ResearchKnowledge").AddComponent<TextMeshProUGUI>();
        researchItem.KnowledgeIcon = researchItem.KnowledgeIcon ?? Child(researchItem.KnowledgeIconParent, "KnowledgeIcon").AddComponent<Image>();
        ResearchChoiceItem choiceItem = DataAssets.Get<ResearchChoiceItem>("ItemPrefab");
        choiceItem.KnowledgeIconParent = choiceItem.KnowledgeIconParent ?? Child(choiceItem.gameObject, "KnowledgeIconParent");
        choiceItem.KnowledgeIconLabel = choiceItem.KnowledgeIconLabel ?? Child(choiceItem.KnowledgeIconParent, "KnowledgeIconLabel").AddComponent<TextMeshProUGUI>();
        choiceItem.KnowledgeCostParent = choiceItem.KnowledgeCostParent ?? Child(choiceItem.gameObject, "KnowledgeCostParent");
        choiceItem.KnowledgeCostLabel = choiceItem.KnowledgeCostLabel ?? Child(choiceItem.KnowledgeCostParent, "KnowledgeCostLabel").AddComponent<TextMeshProUGUI>();
        GlossaryDisplay glossaryDisplay = Hidden<GlossaryDisplay>(canvas, "Glossary");
        GameObject glossary = glossaryDisplay.gameObject;
        glossaryDisplay.StartEntry = DataAssets.Get<GlossaryEntry>("GlossaryOnbu");
        // Its three pages (entry, resource, building), shown one at a time, hold their labels. The texts that show the
        // game's links (glossary pages, tutorials, log entries) follow a clicked link.
        GameObject entryPage = glossaryDisplay.EntryParent = Child(glossary, "EntryParent");
        GameObject resourcePage = glossaryDisplay.ResourceParent = Child(glossary, "ResourceParent");
        GameObject buildingPage = glossaryDisplay.BuildingParent = Child(glossary, "BuildingParent");
        glossaryDisplay.TitleLabel = Child(entryPage, "TitleLabel").AddComponent<TextMeshProUGUI>();
        glossaryDisplay.DescriptionLabel = LinkText(entryPage, "DescriptionLabel");
        glossaryDisplay.ResourceTitleLabel = Child(resourcePage, "ResourceTitleLabel").AddComponent<TextMeshProUGUI>();
        glossaryDisplay.ResourceDescriptionLabel = Child(resourcePage, "ResourceDescriptionLabel").AddComponent<TextMeshProUGUI>();
        glossaryDisplay.ResourceDetailsLabel = LinkText(resourcePage, "ResourceDetailsLabel");
        glossaryDisplay.BuildingTitleLabel = Child(buildingPage, "BuildingTitleLabel").AddComponent<TextMeshProUGUI>();
        glossaryDisplay.BuildingDescriptionLabel = Child(buildingPage, "BuildingDescriptionLabel").AddComponent<TextMeshProUGUI>();
        glossaryDisplay.BuildingDetailsLabel = LinkText(buildingPage, "BuildingDetailsLabel");
        glossaryDisplay.BuildingConstructionCostGrid = Child(buildingPage, "BuildingConstructionCostGrid").AddComponent<ResourceGrid>();
        TutorialUi tutorial = DataAssets.Get<TutorialUi>("TutorialPrefab");
        tutorial.Description = tutorial.Description ?? LinkText(tutorial.gameObject, "Description");
        NotificationLogEntry logEntry = DataAssets.Get<NotificationLogEntry>("EntryPrefab");
        logEntry.TextLabel = logEntry.TextLabel ?? LinkText(logEntry.gameObject, "TextLabel");
        // The Onbu's status rings each warn with the notification their stat implies (Trust warns of nothing).
        AnimalStatusDisplay status = Child(canvas, "AnimalStatusDisplay").AddComponent<AnimalStatusDisplay>();
        status.Health = StatusRing(status, "Health", "NotificationOnbuReactionLowHealth");
        status.Poison = StatusRing(status, "Poison", "NotificationOnbuReactionPoisoned");
        status.Energy = StatusRing(status, "Energy", "NotificationOnbuReactionSleepy");
        status.Hunger = StatusRing(status, "Hunger", "NotificationOnbuReactionHungry");
        // The tutorial's intro slides, shown before the tutorial starts.
        Hidden<TutorialDisplay>(canvas, "TutorialDisplay").StartSlides = new[] { new TranslationTerm { Term = "Tutorial/Slide1" }, new TranslationTerm { Term = "Tutorial/Slide2" } };
        Child(canvas, "LogPanel").AddComponent<NotificationLogPanel>().MaxCount = 30;
        // Each ending of the Dead-Onbu epilogue unlocks its monument's research.
        DeadOnbuPanel epilogue = Hidden<DeadOnbuPanel>(canvas, "DeadOnbuPanel");
        epilogue.CooperationEnding.MonumentResearchSetting = DataAssets.Get<ResearchSetting>("Research_Monument");
        epilogue.OnbuEnding.MonumentResearchSetting = DataAssets.Get<ResearchSetting>("Research_OnbuMonument");
        epilogue.PeopleEnding.MonumentResearchSetting = DataAssets.Get<ResearchSetting>("Research_PeopleMonument");
        // The game's end: a finished monument picks its ending.
        GameEndPanel ending = Hidden<GameEndPanel>(canvas, "GameEndPanel");
        ending.CooperationEnding.MonumentSetting = DataAssets.Get<OccupantSettings>("MonumentCooperation");
        ending.OnbuEnding.MonumentSetting = DataAssets.Get<OccupantSettings>("MonumentOnbu");
        ending.PeopleEnding.MonumentSetting = DataAssets.Get<OccupantSettings>("MonumentPeople");
        // The loading screen holds the tips panel (terms Tips/...); the FPS window waits for the dev console.
        GameObject loading = Child(canvas, "LoadingScreenCanvas");
        refs.UIRoot.LoadingScreenCanvas = loading.AddComponent<CanvasGroup>();
        LoadScreen tips = Child(loading, "LoadScreen").AddComponent<LoadScreen>();
        tips.ShowTips = true;
        tips.TipIdentifier = "Tips";
        tips.MinimumTimeForTipVisibility = 5;
        Child(canvas, "FpsDebugInfo").AddComponent<FpsDebugInfo>();
        refs.Console = new GameObject("QuantumConsole").AddComponent<QuantumConsole>();
        refs.MusicPlayer = new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
        refs.Camera = MainCamera();
        refs.WorldMapCamera = Child(refs.gameObject, "WorldMapCamera").AddComponent<Camera>();
        // The world-map camera moves between targets that its pivot carries along behind the Onbu on the map.
        refs.WorldMapCameraPivot = Child(refs.gameObject, "WorldMapCameraPivot").transform;
        refs.WorldMapCameraCloseTarget = Child(refs.WorldMapCameraPivot.gameObject, "WorldMapCameraCloseTarget").transform;
        refs.WorldMapCameraFarTarget = Child(refs.WorldMapCameraPivot.gameObject, "WorldMapCameraFarTarget").transform;
        refs.WorldMapCameraFarTarget.localPosition = new Vector3(0f, 3f, -2f);
        refs.FlatGroundAndSkyCamera = Child(refs.gameObject, "FlatGroundAndSkyCamera").AddComponent<Camera>();
        refs.PlateauZPreparationCamera = Child(refs.gameObject, "PlateauZPreparationCamera").AddComponent<Camera>();
        refs.IDCamera = Child(refs.gameObject, "IDCamera").AddComponent<Camera>();
        refs.IDCamera.targetTexture = new RenderTexture(Screen.width, Screen.height, 24);
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    // Game with its PlayerInput; its canvas is the scene's UI root.
    private static void AddGame(GameObject canvas, SceneReferences references, bool provideSettingsOnly)
    {
        GameObject go = new GameObject("Game");
        Game game = go.AddComponent<Game>();
        Set(game, "settings", DataAssets.Get<Settings>("Settings"));
        Set(game, "provideSettingsOnly", provideSettingsOnly);
        Set(game, "UIRootTransform", canvas);
        Set(game, "sceneReferences", references);
        if (references == null)
        {
            SceneFiller.KeepNull(game, "sceneReferences");
        }
        go.AddComponent<PlayerInput>().actions = DataAssets.Single<InputActionAsset>();
    }

    // The settings panel (start screen and pause menu) with its tabs' sub-panels, which a list in the scene names.
    private static void SettingsPanel(GameObject canvas)
    {
        SettingsPanel panel = Child(canvas, "SettingsPanel").AddComponent<SettingsPanel>();
        panel.SubSettingPanels = new List<SubSettingsPanel>
        {
            SubPanel<GeneralSettingsPanel>(panel, ESettingsCategory.General),
            SubPanel<GraphicSettingsPanel>(panel, ESettingsCategory.Graphics),
            SubPanel<ControlSettingsPanel>(panel, ESettingsCategory.Controls),
            SubPanel<AudioSettingsPanel>(panel, ESettingsCategory.Audio),
            SubPanel<TwitchSettingsPanel>(panel, ESettingsCategory.Twitch)
        };
        // Its navigator steps through the tabs' buttons with the shoulder buttons (Q, E) and shows the tab it selects;
        // the Back action (Escape, East) presses Back.
        List<Selectable> tabs = new List<Selectable>();
        foreach (string tab in new[] { "GeneralButton", "GraphicsButton", "ControlsButton", "AudioButton", "TwitchButton" })
        {
            tabs.Add(Child(panel.gameObject, tab).AddComponent<ExposedButton>());
            Set(panel, tab, tabs[tabs.Count - 1]);
        }
        panel.navigator = Child(panel.gameObject, "navigator").AddComponent<ExposedButtonListNavigator>();
        panel.navigator.Children = tabs;
        panel.navigator.TriggerOnSelect = true;
        panel.navigator.LeftAction = DataAssets.Get<InputActionReference>("SettingsView/PreviousTab");
        panel.navigator.RightAction = DataAssets.Get<InputActionReference>("SettingsView/NextTab");
        panel.BackButton = Child(panel.gameObject, "BackButton").AddComponent<ExposedButton>();
        panel.BackButton.InputAction = DataAssets.Get<InputActionReference>("SettingsView/Back");
    }

    // A panel's button that the stick finds at its place in the panel, pressed also by the action the scene gives it.
    private static ExposedButton PanelButton(GameObject panel, string name, float x, float y, string action)
    {
        ExposedButton button = Navigable(Child(panel, name).AddComponent<ExposedButton>(), x, y);
        button.InputAction = action == null ? null : DataAssets.Get<InputActionReference>(action);
        return button;
    }

    private static ExposedButton Navigable(ExposedButton button, float x, float y)
    {
        button.UseSpecificNavigation = true;
        button.transform.localPosition = new Vector3(x, y, 0f);
        return button;
    }

    private static Toggle PanelToggle(GameObject panel, string name, float y)
    {
        Toggle toggle = Child(panel, name).AddComponent<Toggle>();
        toggle.transform.localPosition = new Vector3(0f, y, 0f);
        return toggle;
    }

    // A confirmation dialog (the game's prefab) stands in front of its panel, Yes and No side by side; it selects Yes when shown.
    private static void Dialog(ConfirmationDialog dialog)
    {
        dialog.transform.localPosition = new Vector3(0f, 0f, -10f);
        Navigable(dialog.YesButton, 0f, 0f);
        Navigable(dialog.NoButton, 1f, 0f);
        dialog.gameObject.AddComponent<ChangeControllerFocusOnEnable>().Target = dialog.YesButton.gameObject;
    }

    private static SubSettingsPanel SubPanel<T>(SettingsPanel panel, ESettingsCategory category) where T : SubSettingsPanel
    {
        T sub = Child(panel.gameObject, typeof(T).Name).AddComponent<T>();
        sub.SettingsCategory = category;
        return sub;
    }

    private static AnimalStatusRing StatusRing(AnimalStatusDisplay display, string name, string notification)
    {
        AnimalStatusRing ring = Child(display.gameObject, name).AddComponent<AnimalStatusRing>();
        ring.Notification = DataAssets.Get<NotificationSetting>(notification);
        // Hovering the ring shows its stat's value in its tooltip's term.
        ring.ToolTip = ring.gameObject.AddComponent<UITooltip>();
        ring.ToolTip.TooltipTerm = new TranslationTerm { Term = "Animal/StatusRings/" + name };
        return ring;
    }

    private static GameObject UiGroup(GameObject canvas, string name, out CanvasGroup group, out GraphicRaycaster raycaster)
    {
        GameObject ui = Child(canvas, name);
        ui.AddComponent<Canvas>();
        raycaster = ui.AddComponent<GraphicRaycaster>();
        group = ui.AddComponent<CanvasGroup>();
        return ui;
    }

    private static TextMeshProUGUI LinkText(GameObject parent, string name)
    {
        TextMeshProUGUI text = Child(parent, name).AddComponent<TextMeshProUGUI>();
        text.gameObject.AddComponent<HandleGlossaryLinks>();
        return text;
    }

    private static DirectionCommandButton DirectionButton(GameObject parent, string name, string command)
    {
        DirectionCommandButton button = Child(parent, name).AddComponent<DirectionCommandButton>();
        button.Command = DataAssets.Get<AnimalCommandWithoutHorn>(command);
        // An accepted command's hand shows for two seconds; the chat's poll asks whether the Onbu should take this path.
        button.AnimationDuration = 2f;
        button.DirectionPollQuestion = new TranslationTerm { Term = "Animal/DirectionCommands/" + command + "Poll" };
        return button;
    }

    private static GameObject Canvas(string name)
    {
        GameObject canvas = new GameObject(name, typeof(RectTransform));
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<GraphicRaycaster>();
        return canvas;
    }

    private static Camera MainCamera()
    {
        GameObject go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        return go.AddComponent<Camera>();
    }

    // A child that starts hidden, as popups do, with its component.
    private static T Hidden<T>(GameObject parent, string name) where T : Component
    {
        GameObject hidden = Child(parent, name);
        hidden.SetActive(false);
        return hidden.AddComponent<T>();
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = parent.transform is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
