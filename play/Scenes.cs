// The two scenes' root objects (Unity keeps them in scene files); the scene filler wires the rest (GUIDE.md "Scenes").
using System.Reflection;
using Assets.Scripts.Components.StartScreen;
using QFSW.QC;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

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
        SceneFiller.StartInactive(typeof(PopUpComponent));
        SceneFiller.StartInactive(typeof(ErrorPopUp));
    }

    private static void BuildStartscreen()
    {
        GameObject canvas = Canvas("Canvas");
        AddGame(canvas, null, true);
        new GameObject("GameSettings").AddComponent<GameSettings>();
        canvas.AddComponent<StartScreenUi>();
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
        // What the filler cannot guess (GameSettings comes along from the start screen, DontDestroyOnLoad):
        BuildingDisplay buildings = Child(canvas, "BuildingDisplay").AddComponent<BuildingDisplay>();
        buildings.CategoryButtonContainer = (RectTransform)Child(buildings.gameObject, "CategoryButtonContainer").transform;
        for (BuildingCategory category = BuildingCategory.Village; category < BuildingCategory.LASTENTRY; category++)
        {
            Child(buildings.CategoryButtonContainer.gameObject, category + "Button").AddComponent<BuildingCategoryButton>().Category = category;
        }
        WorldMapLocationDisplay worldMap = Child(canvas, "WorldMapLocationDisplay").AddComponent<WorldMapLocationDisplay>();
        worldMap.GoNorthButton = DirectionButton(worldMap.gameObject, "GoNorthButton", "GoNorth");
        worldMap.GoSouthButton = DirectionButton(worldMap.gameObject, "GoSouthButton", "GoSouth");
        GameObject glossary = Child(canvas, "Glossary");
        glossary.SetActive(false);
        glossary.AddComponent<GlossaryDisplay>().StartEntry = DataAssets.Get<GlossaryEntry>("GlossaryOnbu");
        Child(canvas, "LogPanel").AddComponent<NotificationLogPanel>().MaxCount = 30;
        refs.Console = new GameObject("QuantumConsole").AddComponent<QuantumConsole>();
        refs.MusicPlayer = new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
        refs.Camera = MainCamera();
        refs.WorldMapCamera = Child(refs.gameObject, "WorldMapCamera").AddComponent<Camera>();
        refs.FlatGroundAndSkyCamera = Child(refs.gameObject, "FlatGroundAndSkyCamera").AddComponent<Camera>();
        refs.PlateauZPreparationCamera = Child(refs.gameObject, "PlateauZPreparationCamera").AddComponent<Camera>();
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

    private static DirectionCommandButton DirectionButton(GameObject parent, string name, string command)
    {
        DirectionCommandButton button = Child(parent, name).AddComponent<DirectionCommandButton>();
        button.Command = DataAssets.Get<AnimalCommandWithoutHorn>(command);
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
