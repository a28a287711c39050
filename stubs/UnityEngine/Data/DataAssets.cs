// Stand-in's own asset database (Unity keeps assets in its project): loads the game's data from src/Data lazily by
// name and type, as /work/tools/DATA.md describes — JSON ScriptableObjects, PNG textures/sprites, text assets,
// .inputactions files, "Map/Action" action references and blank placeholders for missing art and prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class DataAssets
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        private static Dictionary<string, string> _jsonFiles;
        private static string _folder;
        private static GameObject _prefabRoot;

        // The src/Data folder: ONBU_DATA_DIR, else found by walking up from the program folder or the current folder.
        public static string Folder
        {
            get
            {
                if (_folder != null)
                {
                    return _folder;
                }
                string env = Environment.GetEnvironmentVariable("ONBU_DATA_DIR");
                if (!string.IsNullOrEmpty(env) && Directory.Exists(env))
                {
                    return _folder = env;
                }
                foreach (string start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
                {
                    for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    {
                        string candidate = Path.Combine(dir.FullName, "src", "Data");
                        if (Directory.Exists(candidate))
                        {
                            return _folder = candidate;
                        }
                    }
                }
                Debug.LogWarning("[DataAssets] src/Data not found; no data loaded.");
                return _folder = "";
            }
        }

        public static T Get<T>(string name) where T : Object => (T)Get(typeof(T), name);

        public static T[] All<T>() where T : Object => All(typeof(T)).Cast<T>().ToArray();

        public static T Single<T>() where T : Object => (T)Single(typeof(T));

        // The only asset of the type (JSON assets, input action assets, text assets), else null.
        public static Object Single(Type type)
        {
            Object[] all = All(type);
            return all.Length == 1 ? all[0] : null;
        }

        public static Object[] All(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (KeyValuePair<string, string> entry in JsonFiles())
            {
                Type assetType = FindType(Path.GetFileName(Path.GetDirectoryName(entry.Value)));
                if (assetType != null && type.IsAssignableFrom(assetType))
                {
                    result.Add(Get(assetType, entry.Key));
                }
            }
            if (type.IsAssignableFrom(typeof(InputActionAsset)) && type != typeof(Object))
            {
                result.AddRange(Files("Input", "*.inputactions").Select(f => Get(typeof(InputActionAsset), Path.GetFileNameWithoutExtension(f))));
            }
            if (type == typeof(TextAsset))
            {
                result.AddRange(Files("Text", "*.*").Select(f => Get(typeof(TextAsset), Path.GetFileNameWithoutExtension(f))));
            }
            return result.ToArray();
        }

        // The asset of that name, resolved by the field's type (see DATA.md); null for an empty name.
        public static Object Get(Type type, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // A JSON ScriptableObject is cached under its bare name, and any other asset under its
            // type's full name, a slash and the name. For example, Get(typeof(Sprite), "Hero")
            // uses "UnityEngine.Sprite/Hero", so the same name asked for as a Texture2D is loaded
            // and cached as a separate object.
            string key = (JsonFiles().ContainsKey(name) && typeof(ScriptableObject).IsAssignableFrom(type) ? "" : type.FullName + "/") + name;
            if (_cache.TryGetValue(key, out Object cached) && Object.IsAlive(cached))
            {
                return cached;
            }
            Object asset = Load(type, name, key);
            // Components are not renamed because setting a component's name renames its GameObject
            // (Component.SetName), and Blank has already named that prefab.
            if (asset != null && !(asset is Component))
            {
                asset.name = name;
            }
            return _cache[key] = asset;
        }

        private static Object Load(Type type, string name, string key)
        {
            if (JsonFiles().TryGetValue(name, out string path) && typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Type assetType = FindType(Path.GetFileName(Path.GetDirectoryName(path)));
                if (assetType == null || !type.IsAssignableFrom(assetType))
                {
                    Debug.LogWarning($"[DataAssets] {path} is not a {type.Name}.");
                    return null;
                }
                ScriptableObject asset = ScriptableObject.CreateInstance(assetType);
                asset.name = name;
                // The asset is cached before its fields are read. A JSON reference back to it,
                // directly or through other assets, then resolves to this same instance instead of
                // loading it again.
                _cache[key] = asset;
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                {
                    Populate(asset, document.RootElement);
                }
                return asset;
            }
            if (type == typeof(InputActionAsset))
            {
                string file = Path.Combine(Folder, "Input", name + ".inputactions");
                return File.Exists(file) ? InputActionAsset.FromJson(File.ReadAllText(file)) : Blank(type, name);
            }
            if (type == typeof(InputActionReference))
            {
                All(typeof(InputActionAsset));
                return ScriptableObject.CreateInstance(type);
            }
            if (type == typeof(TextAsset))
            {
                string file = Files("Text", name + ".*").FirstOrDefault();
                return file != null ? new TextAsset(File.ReadAllText(file)) : Blank(type, name);
            }
            if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
            {
                string file = Path.Combine(Folder, "Textures", name + ".png");
                // A missing PNG still gives a 4 by 4 texture, or a sprite over it, rather than
                // null, whereas Unity's loading calls return null for an asset that does not
                // exist.
                Texture2D texture = new Texture2D(4, 4);
                if (File.Exists(file))
                {
                    texture.LoadImage(File.ReadAllBytes(file));
                }
                texture.name = name;
                return type == typeof(Sprite) ? Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : texture;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && type.Assembly != typeof(Object).Assembly)
            {
                Debug.LogWarning($"[DataAssets] no {type.Name} asset named '{name}'; using a blank one.");
            }
            return Blank(type, name);
        }

        // Forgets the loaded assets (their prefabs went with the engine's objects), so they load afresh.
        internal static void Reset()
        {
            _cache.Clear();
        }

        // A blank placeholder; prefabs (GameObject or component, with a RectTransform as UI prefabs have) live under an
        // inactive root that survives scene loads.
        private static Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (!Object.IsAlive(_prefabRoot))
                {
                    _prefabRoot = new GameObject("[Prefabs]");
                    _prefabRoot.SetActive(false);
                    _prefabRoot._dontDestroyOnLoad = true;
                }
                GameObject prefab = new GameObject(name, typeof(RectTransform));
                prefab.transform.SetParent(_prefabRoot.transform, false);
                if (type == typeof(GameObject))
                {
                    // A prefab the data gives a component (<ComponentType>/<Name>.json) carries it, with those values
                    if (JsonFiles().TryGetValue(name, out string file) && ComponentType(file) is Type componentType)
                    {
                        PopulateFromData(prefab.AddComponent(componentType), componentType, name);
                    }
                    return prefab;
                }
                if (type.IsAbstract)
                {
                    return null;
                }
                Component component = prefab.GetComponent(type) ?? prefab.AddComponent(type);
                PopulateFromData(component, type, name);
                return component;
            }
            if (type.IsAbstract)
            {
                return null;
            }
            Object blank = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)EngineLoop.CreateInstanceOf(type);
            blank.name = name;
            PopulateFromData(blank, type, name);
            return blank;
        }

        // The component type a data file's folder names, if it names one.
        private static Type ComponentType(string file)
        {
            string folder = Path.GetFileName(Path.GetDirectoryName(file));
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                .FirstOrDefault(t => t.Name == folder && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
        }

        // The serialized values the data gives (<Type>/<Name>.json): a prefab's, or what the code reads of art (a clip's length).
        private static void PopulateFromData(Object target, Type type, string name)
        {
            if (JsonFiles().TryGetValue(name, out string path) && Path.GetFileName(Path.GetDirectoryName(path)) == type.Name)
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    Populate(target, document.RootElement);
                }
            }
        }

        // True for the placeholder prefabs (which the scene filler leaves alone until they are instantiated).
        public static bool IsPrefab(GameObject go) => Object.IsAlive(_prefabRoot) && go.transform.root == _prefabRoot.transform;

        // Sets the fields named in the JSON object (public or [SerializeField], base classes included).
        public static void Populate(object target, JsonElement json)
        {
            foreach (JsonProperty property in json.EnumerateObject().Where(p => p.Name != "$type"))
            {
                FieldInfo field = null;
                for (Type t = target.GetType(); t != null && field == null; t = t.BaseType)
                {
                    field = t.GetField(property.Name, Flags);
                }
                if (field == null || field.IsStatic)
                {
                    Debug.LogWarning($"[DataAssets] {target.GetType().Name} has no field '{property.Name}'.");
                    continue;
                }
                field.SetValue(target, Convert(property.Value, field.FieldType, field.GetValue(target)));
            }
        }

        private static object Convert(JsonElement value, Type type, object existing)
        {
            if (value.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return Get(type, value.GetString());
            }
            if (type == typeof(string))
            {
                return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            }
            if (type.IsEnum)
            {
                return value.ValueKind == JsonValueKind.String ? Enum.Parse(type, value.GetString(), true) : Enum.ToObject(type, value.GetInt64());
            }
            if (type == typeof(bool))
            {
                return value.GetBoolean();
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return System.Convert.ChangeType(value.GetDecimal(), type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                Array array = Array.CreateInstance(element, value.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in value.EnumerateArray())
                {
                    array.SetValue(Convert(item, element, null), i++);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in value.EnumerateArray())
                {
                    list.Add(Convert(item, type.GetGenericArguments()[0], null));
                }
                return list;
            }
            if (value.ValueKind == JsonValueKind.Object && existing is IDictionary dictionary)
            {
                // A serialized dictionary (UnitySerializedDictionary) gives an entry per property, keyed by its name
                Type[] entry = dictionary.GetType().GetInterface("IDictionary`2").GetGenericArguments();
                foreach (JsonProperty property in value.EnumerateObject())
                {
                    object key = entry[0].IsEnum ? Enum.Parse(entry[0], property.Name, true) : System.Convert.ChangeType(property.Name, entry[0], CultureInfo.InvariantCulture);
                    dictionary[key] = Convert(property.Value, entry[1], null);
                }
                return dictionary;
            }
            if (value.ValueKind == JsonValueKind.Object)
            {
                // A [SerializeReference] value (interface or abstract field type) names its class under "$type".
                if (value.TryGetProperty("$type", out JsonElement concrete))
                {
                    string typeName = concrete.GetString();
                    // First throws InvalidOperationException when no loaded type has that name and
                    // also fits the field's type.
                    type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).First(t => t.Name == typeName && type.IsAssignableFrom(t));
                    existing = null;
                }
                object instance = existing ?? EngineLoop.CreateInstanceOf(type);
                SerializationDefaults.Fill(instance);
                Populate(instance, value);
                return instance;
            }
            return JsonSerializer.Deserialize(value.GetRawText(), type);
        }

        private static Dictionary<string, string> JsonFiles()
        {
            if (_jsonFiles == null)
            {
                _jsonFiles = new Dictionary<string, string>();
                if (Folder != "")
                {
                    foreach (string file in Directory.GetFiles(Folder, "*.json", SearchOption.AllDirectories))
                    {
                        // Files are keyed by name alone across all subfolders, so of two files
                        // with the same name only the one listed last is kept; Unity tells assets
                        // apart by their path.
                        _jsonFiles[Path.GetFileNameWithoutExtension(file)] = file;
                    }
                }
            }
            return _jsonFiles;
        }

        private static IEnumerable<string> Files(string folder, string pattern)
        {
            string dir = Path.Combine(Folder, folder);
            return Folder != "" && Directory.Exists(dir) ? Directory.GetFiles(dir, pattern).OrderBy(f => f) : Enumerable.Empty<string>();
        }

        private static Type FindType(string name)
        {
            if (_types.TryGetValue(name, out Type known))
            {
                return known;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in SafeTypes(assembly))
                {
                    if (t.Name == name && typeof(ScriptableObject).IsAssignableFrom(t))
                    {
                        return _types[name] = t;
                    }
                }
            }
            return _types[name] = null;
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
