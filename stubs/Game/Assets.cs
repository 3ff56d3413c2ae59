// Stand-in for the engine's asset bundles and scene manager. A bundle (and the game's scenes.txt)
// is plain text: "= NAME" starts an asset, "= NAME : Type" is a blank asset of that type; then one
// line per object path, its components after " : ", and "field=value" settings after " ; ".
// A leading "!" starts the object inactive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, List<Object>> assets = new Dictionary<string, List<Object>>();

        /// <summary>
        /// A missing or unreadable file throws here; Unity's LoadFromFile logs an error and returns
        /// null instead.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) => Parse(File.ReadAllText(path));

        public T LoadAsset<T>(string name) where T : Object => Section(name)?.OfType<T>().FirstOrDefault();

        internal List<Object> Section(string name) => assets.TryGetValue(name, out var section) ? section : null;

        internal static AssetBundle Parse(string text)
        {
            var bundle = new AssetBundle();
            var section = new List<Object>();
            var made = new Dictionary<string, GameObject>();
            foreach (var line in text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                if (line.StartsWith("= "))
                {
                    var head = line.Substring(2).Split(new[] { " : " }, StringSplitOptions.None);
                    bundle.assets[head[0]] = section = new List<Object>();
                    if (head.Length > 1) section.Add(Create<Object>(head[1], head[0]));
                    continue;
                }
                var settings = line.Split(new[] { " ; " }, StringSplitOptions.None);
                var declaration = settings[0].Split(new[] { " : " }, StringSplitOptions.None);
                string path = declaration[0].TrimStart('!');
                int slash = path.LastIndexOf('/');
                var gameObject = new GameObject(path.Substring(slash + 1), false) { activeSelf = !declaration[0].StartsWith("!") };
                if (slash < 0) section.Add(gameObject);
                else gameObject.transform.SetParent(made[path.Substring(0, slash)].transform);
                made[path] = gameObject;
                if (declaration.Length > 1)
                    foreach (var type in declaration[1].Split(' ')) gameObject.Add(Create<Component>(type, null));
                foreach (var setting in settings.Skip(1)) Assign(gameObject, setting.Substring(0, setting.IndexOf('=')), setting.Substring(setting.IndexOf('=') + 1));
            }
            return bundle;
        }

        static T Create<T>(string typeName, string name) where T : Object
        {
            var asset = (T)Activator.CreateInstance(typeof(Object).Assembly.GetTypes().First(t => t.Name == typeName), true);
            if (name != null) asset.name = name;
            return asset;
        }

        // Sets the first component member of that name: text, numbers, booleans, enums, a comma
        // list of strings, or a vector as "x,y,z".
        static void Assign(GameObject gameObject, string member, string text)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var component in gameObject.components)
            {
                var field = component.GetType().GetField(member, flags);
                var property = field == null ? component.GetType().GetProperty(member, flags) : null;
                var type = field?.FieldType ?? property?.PropertyType;
                if (type == null) continue;
                var parts = text.Split(',');
                object value = type == typeof(List<string>) ? parts.ToList()
                    : type == typeof(Vector3) ? new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture))
                    : type.IsEnum ? Enum.Parse(type, text)
                    : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                if (field != null) field.SetValue(component, value);
                else property.SetValue(component, value);
                return;
            }
            throw new ArgumentException("No member " + member + " on " + gameObject.name);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        /// <summary>
        /// Any Scene value returns the roots loaded now, even one saved from an earlier load;
        /// Unity's GetRootGameObjects answers for that scene only and throws for a scene no longer
        /// loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() => SceneManager.roots.ToArray();
    }

    public static class SceneManager
    {
        internal static readonly List<GameObject> roots = new List<GameObject>(), kept = new List<GameObject>();
        static Scene active;
        static AssetBundle gameScenes;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        internal static IEnumerable<GameObject> All => kept.Concat(roots);

        /// <summary>
        /// Builds the scene from the game's scenes.txt: levels share the "Level" section and the
        /// intermissions the "Intermission" one.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            if (gameScenes == null)
                using (var reader = new StreamReader(typeof(SceneManager).Assembly.GetManifestResourceStream("scenes.txt")))
                    gameScenes = AssetBundle.Parse(reader.ReadToEnd());
            string section = GetMissionName.LevelNumber(sceneName) > 0 ? "Level"
                : sceneName == "Intermission1" || sceneName == "Intermission2" ? "Intermission" : sceneName;
            var definition = gameScenes.Section(section);
            if (definition == null)
            {
                Console.WriteLine("Scene '" + sceneName + "' couldn't be loaded");
                return;
            }
            // The switch happens at once, inside this call, and the old roots are only flagged
            // destroyed, with no OnDisable or OnDestroy sent; Unity loads the scene in the next
            // frame and sends both messages as it unloads.
            foreach (var root in roots) root.Kill();
            roots.Clear();
            active = new Scene { name = sceneName };
            var built = definition.Select(root => ((GameObject)root).Clone()).ToList();
            built.ForEach(AddRoot);
            foreach (var root in built.Where(r => r.activeInHierarchy)) EngineLoop.Activate(root);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        /// <summary>
        /// An object of the active scene by its path from a root, active or not.
        /// </summary>
        internal static GameObject Find(string path)
        {
            var names = path.Split('/');
            var found = roots.FirstOrDefault(r => r.name == names[0]);
            foreach (var name in names.Skip(1))
                found = found?.transform.children.Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
            return found;
        }

        internal static void AddRoot(GameObject root)
        {
            root.inScene = true;
            roots.Add(root);
        }

        internal static void RemoveRoot(GameObject root)
        {
            root.inScene = false;
            roots.Remove(root);
            kept.Remove(root);
        }

        internal static void Keep(GameObject root)
        {
            roots.Remove(root);
            if (!kept.Contains(root)) kept.Add(root);
        }
    }
}
