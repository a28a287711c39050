// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): scenes are builders the host registers;
// a load replaces the current scene's objects at the start of the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static string _pendingScene;
        private static LoadSceneMode _pendingMode;

        // Raised after a scene's builder ran, with every object it created, before any of them gets Awake/OnEnable
        // (stand-in's own: the place to wire what the scene file would have set).
        public static event Action<string, GameObject[]> SceneBuilt;

        // Name of the scene loaded last (stand-in's own).
        public static string ActiveSceneName { get; private set; } = "";

        // Registers the builder that creates a scene's root objects (stand-in's own; called by the host).
        public static void Register(string name, Action build)
        {
            _scenes[name] = build;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!_scenes.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            _pendingScene = sceneName;
            _pendingMode = mode;
        }

        internal static void ProcessPendingLoad()
        {
            if (_pendingScene == null)
            {
                return;
            }
            string sceneName = _pendingScene;
            _pendingScene = null;
            if (_pendingMode == LoadSceneMode.Single)
            {
                foreach (GameObject root in EngineLoop.RootObjects())
                {
                    if (!root._dontDestroyOnLoad)
                    {
                        EngineLoop.DestroyNow(root);
                    }
                }
            }
            ActiveSceneName = sceneName;
            EngineLoop.Suspend();
            try
            {
                _scenes[sceneName]();
                SceneBuilt?.Invoke(sceneName, EngineLoop.SuspendedObjects);
            }
            finally
            {
                EngineLoop.Resume();
            }
        }

        internal static void Reset()
        {
            _pendingScene = null;
            ActiveSceneName = "";
        }
    }
}
