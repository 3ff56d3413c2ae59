// Stand-in for the game engine's core: objects, components, messages, frames, coroutines and the
// main thread's SynchronizationContext. Plain, with just what the plugin and the game stand-in use;
// not the real engine. The launcher drives it through EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[assembly: InternalsVisibleTo("Launcher")]

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
        static bool IsNull(Object o) => o is null || o.destroyed;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject can be copied here: a component fails the cast, where Unity clones
            // the component's GameObject and returns the matching component of the copy.
            var copy = ((GameObject)(Object)original).Clone();
            copy.name = original.name + "(Clone)";
            if (parent == null) SceneManager.AddRoot(copy);
            else copy.transform.SetParent(parent);
            if (copy.activeInHierarchy) EngineLoop.Activate(copy);
            return (T)(Object)copy;
        }

        /// <summary>
        /// A component fails the cast here, where Unity keeps the component's GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => SceneManager.Keep((GameObject)target);

        public static T FindObjectOfType<T>() where T : Object =>
            SceneManager.All.SelectMany(r => r.Tree()).Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => !(c is null));
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null ? inScene : transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            Add(new Transform());
            if (inScene) SceneManager.AddRoot(this);
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            // Only turning on sends messages; turning an object off sends no OnDisable, which
            // Unity does.
            if (!was && activeInHierarchy) EngineLoop.Activate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Add(component);
            if (activeInHierarchy) EngineLoop.Wake(component);
            return component;
        }

        internal void Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component[] GetComponents(Type type) => components.Where(type.IsInstanceOfType).ToArray();
        /// <summary>
        /// Tree also walks inactive children, so a component on an inactive object can be returned;
        /// Unity's GetComponentInChildren without includeInactive skips inactive GameObjects.
        /// </summary>
        public T GetComponentInChildren<T>() => Tree().Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        internal IEnumerable<GameObject> Tree() =>
            new[] { this }.Concat(transform.children.ToList().SelectMany(t => t.gameObject.Tree()));

        internal GameObject Clone()
        {
            var copy = new GameObject(name, false) { activeSelf = activeSelf };
            copy.components.Clear();
            foreach (var component in components) copy.components.Add(component.CloneFor(copy));
            foreach (var child in transform.children) child.gameObject.Clone().transform.SetParent(copy.transform);
            return copy;
        }

        internal void Kill()
        {
            destroyed = true;
            foreach (var component in components) component.destroyed = true;
            foreach (var child in transform.children) child.gameObject.Kill();
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);

        // A copy for Instantiate, with copies of its events.
        internal virtual Component CloneFor(GameObject owner)
        {
            // MemberwiseClone copies every field, private and unserialized ones too, and list or
            // array fields stay shared with the original; Unity's Instantiate copies serialized
            // fields and gives the copy its own lists.
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            copy.awoken = copy.started = false;
            for (var type = GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(UnityEventBase).IsAssignableFrom(field.FieldType)) field.SetValue(copy, ((UnityEventBase)field.GetValue(this)).Copy());
            return copy;
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition, eulerAngles, localScale = new Vector3(1, 1, 1);
        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            // The world position only adds up the parents' local positions; parent rotation and
            // scale are ignored, unlike Unity.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>
        /// A null parent fails here, and the local position is kept, so the world position moves;
        /// Unity's SetParent makes the object a root for null and by default keeps its world
        /// position.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            SceneManager.RemoveRoot(gameObject);
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent.children.Add(this);
        }

        internal override Component CloneFor(GameObject owner)
        {
            var copy = (Transform)base.CloneFor(owner);
            copy.parentTransform = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: changing enabled sends no OnEnable or OnDisable, while Unity's property
        /// does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
    }

    public class CanvasRenderer : Component { }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static Vector3 zero => new Vector3();
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public static Color white => new Color { r = 1, g = 1, b = 1, a = 1 };
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);
    }

    public static class Application
    {
        /// <summary>The game's folder for saves and prefs, set by the launcher.</summary>
        public static string persistentDataPath { get; set; }

        // There is no browser here: the address is printed.
        public static void OpenURL(string url) => Console.WriteLine("Opening URL: " + url);
    }

    /// <summary>
    /// The player loop. One call to Frame is one frame of EngineLoop.Step seconds of game time.
    /// </summary>
    public static class EngineLoop
    {
        public const float Step = 0.02f;
        public static readonly MainThreadContext Context = new MainThreadContext();
        static int frame;
        /// <summary>
        /// Game time advances a fixed Step per frame whatever the wall-clock time, unlike Unity's
        /// Time.time.
        /// </summary>
        static float Time => frame * Step;
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float resumeAt;
        }

        public static void Frame()
        {
            Context.Pump();
            frame++;
            foreach (var root in SceneManager.All.ToList()) Tick(root);
            foreach (var routine in routines.ToList())
            {
                // A routine stops only when its owner is destroyed; Unity also stops a
                // MonoBehaviour's coroutines when its GameObject is deactivated.
                if (routine.owner == null) routines.Remove(routine);
                else if (Time >= routine.resumeAt - 0.0001f) Advance(routine);
            }
        }

        static void Tick(GameObject gameObject)
        {
            foreach (var component in gameObject.components.ToList())
            {
                if (!gameObject.activeInHierarchy || !(component is Behaviour behaviour) || !behaviour.enabled) continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
                // Only Start and Update are sent; FixedUpdate and LateUpdate, which Unity calls
                // each frame, never run.
                Send(behaviour, "Update");
            }
            foreach (var child in gameObject.transform.children.ToList())
                if (child.gameObject.activeInHierarchy) Tick(child.gameObject);
        }

        internal static void Activate(GameObject gameObject)
        {
            foreach (var component in gameObject.components.ToList()) Wake(component);
            foreach (var child in gameObject.transform.children.ToList())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Wake(Component component)
        {
            if (!component.awoken)
            {
                component.awoken = true;
                Send(component, "Awake");
            }
            if (!(component is Behaviour behaviour) || behaviour.enabled) Send(component, "OnEnable");
        }

        // Messages are found by name, private ones too, and called by reflection; an exception is
        // logged and the frame goes on, as in the engine.
        static void Send(Component component, string message)
        {
            var key = (component.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
                messages[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("Exception in " + key.Item1.Name + "." + message + ": " + e.InnerException);
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { owner = owner, body = body };
            routines.Add(routine);
            Advance(routine);
        }

        static void Advance(Routine routine)
        {
            bool more;
            try
            {
                more = routine.body.MoveNext();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in coroutine: " + e);
                more = false;
            }
            if (!more) routines.Remove(routine);
            else routine.resumeAt = Time + (routine.body.Current is WaitForSeconds wait ? wait.seconds : Step);
        }
    }

    /// <summary>
    /// Runs await continuations on the main thread when the loop pumps it, counts the async void
    /// operations in flight, and logs an exception thrown in one instead of ending the program.
    /// </summary>
    public sealed class MainThreadContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        int operations;

        public bool Pending
        {
            get { lock (queue) return operations > 0 || queue.Count > 0; }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) queue.Enqueue((d, state));
        }

        public override void OperationStarted()
        {
            lock (queue) operations++;
        }

        public override void OperationCompleted()
        {
            lock (queue) operations--;
        }

        public void Pump()
        {
            while (true)
            {
                (SendOrPostCallback callback, object state) next;
                lock (queue)
                {
                    if (queue.Count == 0) return;
                    next = queue.Dequeue();
                }
                try
                {
                    next.callback(next.state);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e);
                }
            }
        }
    }
}
