// Stand-in for the Unity engine: only the members that the game's scripts call, plus the frame loop that Unity runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }

    public class Object
    {
        public string name;

        // False once the object is destroyed, as in Unity.
        public static implicit operator bool(Object obj) => obj switch { null => false, Component c => !c.owner.destroyed, GameObject g => !g.destroyed, _ => true };

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = original.Clone(null);
            copy.name += "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        // The object goes at the end of the frame, as in Unity.
        public static void Destroy(GameObject obj) => Engine.destroyed.Add(obj);
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { owner = this };
            components.Add(transform);
            Engine.scene.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent?.owner.activeInHierarchy ?? true);
        /// <summary>
        /// Only the flag changes, whereas Unity also calls OnEnable or OnDisable on the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { owner = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>() => Ancestors().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        /// <summary>
        /// Searches inactive children too, whereas Unity's GetComponentInChildren skips inactive
        /// objects unless includeInactive is true.
        /// </summary>
        public T GetComponentInChildren<T>() => Tree().OfType<T>().FirstOrDefault();
        IEnumerable<GameObject> Ancestors() => transform.parent == null ? new[] { this } : transform.parent.owner.Ancestors().Prepend(this);
        IEnumerable<Component> Tree() => components.Concat(transform.children.SelectMany(c => c.owner.Tree()));

        /// <summary>
        /// Matches the whole name only, whereas Unity's GameObject.Find also takes a path of names
        /// joined by slashes.
        /// </summary>
        public static GameObject Find(string name) => Engine.scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            copy.components.AddRange(components.Skip(1).Select(c => c.CopyTo(copy)));
            foreach (var child in transform.children.ToList()) child.owner.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool started;

        public GameObject gameObject => owner.destroyed
            ? throw new MissingReferenceException($"The object of type '{GetType().Name}' has been destroyed but you are still trying to access it.")
            : owner;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal Component CopyTo(GameObject to)
        {
            var copy = (Component)MemberwiseClone();
            copy.owner = to;
            copy.started = false;
            return copy;
        }
    }

    public class MonoBehaviour : Component { }

    // A child stands at its parent's position plus its localPosition; rotation is about the vertical axis only.
    public class Transform : Component
    {
        public Transform parent { get; private set; }
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : Quaternion.Yaw(parent.rotation.yaw + localRotation.yaw);
            set => localRotation = Quaternion.Yaw(value.yaw - (parent?.rotation.yaw ?? 0));
        }

        public Vector3 forward => new Vector3(MathF.Sin(rotation.yaw * Mathf.Deg2Rad), 0, MathF.Cos(rotation.yaw * Mathf.Deg2Rad));
        internal float scale => localScale.x * (parent?.scale ?? 1);

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            var world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            position = world;
        }

        public void LookAt(Vector3 worldPosition)
        {
            var d = worldPosition - position;
            rotation = Quaternion.Yaw(MathF.Atan2(d.x, d.z) / Mathf.Deg2Rad);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float sqrMagnitude => x * x + y * y + z * z;
        public void Set(float newX, float newY, float newZ) { x = newX; y = newY; z = newZ; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
        internal static Quaternion Yaw(float degrees) => new Quaternion { y = MathF.Sin(degrees * Mathf.Deg2Rad / 2), w = MathF.Cos(degrees * Mathf.Deg2Rad / 2) };
        internal float yaw => 2 * MathF.Atan2(y, w) / Mathf.Deg2Rad;
        // Rotations here are about the vertical axis only, so x and z are dropped.
        public static Quaternion Euler(float x, float y, float z) => Yaw(y);
        public Vector3 eulerAngles => new Vector3(0, (yaw % 360 + 360) % 360, 0);
    }

    /// <summary>
    /// The stub never changes velocity itself: there is no gravity, drag or collision response,
    /// whereas a Unity Rigidbody falls under gravity by default.
    /// </summary>
    public class Rigidbody : Component { public Vector3 velocity; }

    // Each enabled collider is a sphere whose diameter is its object's scale x.
    public class Collider : Component { public bool enabled = true; }
    public class BoxCollider : Collider { }

    // Nothing is rendered: these keep what is set on them.
    public class Material : Object { }
    public class SkinnedMeshRenderer : Component { public Material material; }
    public class Animation : Component { }
    public class Animator : Component
    {
        public string trigger { get; private set; }
        public void SetTrigger(string name) => trigger = name;
    }

    public enum KeyCode { Return = 13, Escape = 27, Space = 32 }

    public static class Input
    {
        // Set by the host: the keys that went down this frame, and where the axes stand.
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float> { ["Horizontal"] = 0, ["Vertical"] = 0 };
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// Gives the value the host set at once, whereas Unity's keyboard axes ramp toward the
        /// pressed direction over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => axes[axisName];
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180;
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Sign(float f) => f >= 0 ? 1 : -1;
    }

    /// <summary>
    /// Nothing in the stub reads timeScale, so setting it to 0 pauses neither the frame loop, nor
    /// the waits, nor the tweens, as it would in Unity.
    /// </summary>
    public static class Time { public static float timeScale = 1; }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
    }

    // The host's part that Unity does: the objects of the scene and the frame loop.
    public static class Engine
    {
        public const float step = 0.02f;
        static int frame;
        static float time => frame * step;
        public static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        internal static readonly List<Func<bool>> tweens = new List<Func<bool>>();
        static readonly List<(float at, Action run)> waits = new List<(float, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Loop context = new Loop();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // A prefab is kept out of the scene: it never runs, and Instantiate copies it in.
        public static GameObject Prefab(GameObject go)
        {
            foreach (var child in go.transform.children) Prefab(child.owner);
            scene.Remove(go);
            return go;
        }

        internal static void After(float seconds, Action run) => waits.Add((time + seconds, run));

        public static void Safe(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError($"{e.GetType().Name}: {e.Message}"); }
        }

        public static void Frame()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                // Of the MonoBehaviour messages, only Start, FixedUpdate, Update, OnTriggerEnter
                // and OnDestroy are ever called. Unity also calls Awake, OnEnable and LateUpdate,
                // which scripts here never receive.
                for (int i = 0; i < scene.Count; i++)
                    foreach (var b in Behaviours(scene[i]).Where(b => !b.started))
                    {
                        b.started = true;
                        Call(b, "Start");
                    }
                Call("FixedUpdate");
                Physics();
                Call("Update");
                frame++;
                foreach (var wait in waits.Where(w => w.at <= time + 0.001f).OrderBy(w => w.at).ToList())
                {
                    waits.Remove(wait);
                    Safe(wait.run);
                }
                tweens.RemoveAll(tween => tween());
                context.Drain();
                foreach (var go in destroyed.ToList()) Remove(go);
                destroyed.Clear();
                if (SceneManagement.SceneManager.toLoad is string name)
                {
                    SceneManagement.SceneManager.toLoad = null;
                    foreach (var go in scene.Where(g => g.transform.parent == null).ToList()) Remove(go);
                    SceneManagement.SceneManager.builders[name]();
                }
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        static IEnumerable<MonoBehaviour> Behaviours(GameObject go) =>
            go.activeInHierarchy ? go.components.OfType<MonoBehaviour>().ToList() : Enumerable.Empty<MonoBehaviour>();

        static void Call(string method)
        {
            for (int i = 0; i < scene.Count; i++)
                foreach (var b in Behaviours(scene[i]).Where(b => b.started)) Call(b, method);
        }

        // Unity calls these private methods by name.
        static void Call(MonoBehaviour b, string method, params object[] args)
        {
            var key = (b.GetType(), method);
            if (!methods.TryGetValue(key, out var info))
                methods[key] = info = key.Item1.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null) Safe(() => info.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null));
        }

        // A Rigidbody moves by its velocity; colliders that begin to overlap get OnTriggerEnter.
        static void Physics()
        {
            var active = scene.Where(g => g.activeInHierarchy).ToList();
            foreach (var body in active.SelectMany(g => g.components.OfType<Rigidbody>())) body.transform.position += body.velocity * step;
            var colliders = active.SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Transform a = colliders[i].transform, b = colliders[j].transform;
                    float reach = (a.scale + b.scale) / 2;
                    // Any two enabled colliders that overlap count, with no check of isTrigger or
                    // of a Rigidbody, unlike Unity, where OnTriggerEnter needs a trigger on one
                    // side and a Rigidbody on one side. No OnTriggerExit or OnTriggerStay is sent.
                    if ((a.position - b.position).sqrMagnitude < reach * reach) now.Add((colliders[i], colliders[j]));
                }
            var entered = now.Where(pair => !touching.Contains(pair)).ToList();
            touching = now;
            foreach (var (a, b) in entered)
            {
                foreach (var m in Behaviours(a.owner)) Call(m, "OnTriggerEnter", b);
                foreach (var m in Behaviours(b.owner)) Call(m, "OnTriggerEnter", a);
            }
        }

        static void Remove(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToList()) Remove(child.owner);
            foreach (var b in go.components.OfType<MonoBehaviour>()) Call(b, "OnDestroy");
            go.destroyed = true;
            go.transform.parent?.children.Remove(go.transform);
            scene.Remove(go);
        }

        // async void methods post their exceptions here, as in Unity; the loop runs what is posted.
        sealed class Loop : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public void Drain()
            {
                while (posted.Count > 0)
                {
                    var (d, state) = posted.Dequeue();
                    Safe(() => d(state));
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Set by the host: what makes each scene anew, as a saved scene would.
        public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static string toLoad;
        public static void LoadScene(string sceneName) => toLoad = sceneName;
    }
}
