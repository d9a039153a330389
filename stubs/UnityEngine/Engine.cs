// A stand-in for the Unity engine: the scene, its objects and components, and Host, the engine's loop.
// No renderer and no sound device: what would be drawn is not, what would be heard is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastId;
        private readonly int _id = ++_lastId;
        public string name { get; set; }
        public int GetInstanceID() { return _id; }
        public override string ToString() { return name; }
        /// <summary>
        /// Only null tests false here; in Unity a destroyed object tests false too.
        /// </summary>
        public static implicit operator bool(Object o) { return o != null; }
        public static T FindObjectOfType<T>() where T : Object { return Host.Active<T>().FirstOrDefault(); }
    }

    public class GameObject : Object
    {
        private bool _active = true;
        internal readonly List<Component> Components = new List<Component>();
        public GameObject(string name) { this.name = name; AddComponent<Transform>(); Host.Scene.Add(this); }
        public Transform transform { get { return (Transform)Components[0]; } }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) { return this.tag == tag; }
        /// <summary>
        /// Only the flag changes here. Unity also calls OnEnable or OnDisable on the object's
        /// behaviours when the state changes.
        /// </summary>
        public void SetActive(bool value) { _active = value; }
        public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public T GetComponent<T>() { return Components.OfType<T>().FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponent<T>() ?? transform.Children.Where(c => c.gameObject.activeInHierarchy).Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null); }
        /// <summary>
        /// A message that no behaviour defines is dropped silently here, whereas Unity by default
        /// logs an error for a message without a receiver.
        /// </summary>
        public void SendMessage(string methodName, object value) { foreach (var b in Components.OfType<MonoBehaviour>().ToList()) b.Call(methodName, value); }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = field.FieldType;
                if (field.GetValue(component) == null && (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    field.SetValue(component, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
                }
            }
            Components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
    }

    public class MonoBehaviour : Component
    {
        internal bool Started;
        public void Invoke(string methodName, float time) { Host.Invokes.Add(Tuple.Create(this, methodName, Time.time + time)); }

        internal void Call(string methodName, params object[] args)
        {
            var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null && gameObject.activeInHierarchy)
            {
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
            }
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 position { get { return _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition; } set { localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position); } }
        public Quaternion rotation { get { return _parent == null ? localRotation : _parent.rotation * localRotation; } set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return Vector3.up; } }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                _parent?.Children.Remove(this);
                _parent = value;
                _parent?.Children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }
    }

    /// <summary>The engine's loop, the one name here that is not Unity's: it plays the scene in fixed steps.</summary>
    public static class Host
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal static readonly List<Tuple<MonoBehaviour, string, float>> Invokes = new List<Tuple<MonoBehaviour, string, float>>();

        internal static List<T> Active<T>() { return Scene.Where(o => o.activeInHierarchy).SelectMany(o => o.Components.OfType<T>()).ToList(); }

        public static void Step()
        {
            foreach (var behaviour in Active<MonoBehaviour>().Where(b => !b.Started))
            {
                behaviour.Started = true;
                behaviour.Call("Start");
            }
            foreach (var invoke in Invokes.Where(i => i.Item3 <= Time.time + 0.001f).ToList())
            {
                Invokes.Remove(invoke);
                invoke.Item1.Call(invoke.Item2);
            }
            Active<MonoBehaviour>().ForEach(b => b.Call("FixedUpdate"));
            Physics.Step();
            // Update runs once after every fixed step here; in Unity it runs once per rendered
            // frame, at a rate separate from FixedUpdate.
            Active<MonoBehaviour>().ForEach(b => b.Call("Update"));
            Active<Animator>().ForEach(a => a.Transit());
            Time.Steps++;
        }

        public static void Run(float seconds) { for (var i = 0; i < Math.Round(seconds / Time.deltaTime); i++) Step(); }
        public static void Clear() { Scene.Clear(); Invokes.Clear(); Physics.Triggered.Clear(); Time.Steps = 0; }
    }

    public static class Time
    {
        internal static int Steps;
        /// <summary>
        /// This is always 0.02 here, in Update too; in Unity, Update sees the last frame's
        /// duration.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
        public static float time { get { return Steps * deltaTime; } }
    }

    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();
        public static int Range(int min, int max) { return Generator.Next(min, max); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void DrawRay(Vector3 start, Vector3 direction, Color color) { }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color red { get { return new Color(1, 0, 0); } }
    }

    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { Console.WriteLine("Sound {0} at {1}, volume {2:0.00}", clip.name, position, volume); }
    }

    public class Animator : Component
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, int> _integers = new Dictionary<string, int>();
        private readonly List<Tuple<string, string, string, bool>> _transitions = new List<Tuple<string, string, string, bool>>();
        /// <summary>The controller, set by the scene: its layer's name and the current state, the default one first.</summary>
        public string layerName = "Base Layer", state;
        /// <summary>A transition of the controller; a null from is any state.</summary>
        public void AddTransition(string from, string to, string parameter, bool value) { _transitions.Add(Tuple.Create(from, to, parameter, value)); }
        /// <summary>
        /// .NET string hashes are randomized per process, so these values change between runs,
        /// unlike Unity's, which stay the same.
        /// </summary>
        public static int StringToHash(string name) { return name.GetHashCode(); }
        public void SetBool(string name, bool value) { _bools[name] = value; }
        public int GetInteger(string name) { return _integers.GetValueOrDefault(name); }
        public void SetInteger(string name, int value) { _integers[name] = value; }
        /// <summary>
        /// layerIndex is ignored: the one layer answers for every index.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { nameHash = StringToHash(layerName + "." + state) }; }

        internal void Transit()
        {
            // The state changes at once here, while Unity blends over a transition's duration.
            var transition = _transitions.FirstOrDefault(t => (t.Item1 == null || t.Item1 == state) && _bools.GetValueOrDefault(t.Item3) == t.Item4);
            if (transition != null) state = transition.Item2;
        }
    }

    public struct AnimatorStateInfo
    {
        public int nameHash;
    }

    /// <summary>No navigation mesh: the agent heads straight for its destination on the plane, and does not route around walls.</summary>
    public class NavMeshAgent : Component
    {
        /// <summary>
        /// The agent never moves its transform here; in Unity, with updatePosition on, it moves the
        /// object itself.
        /// </summary>
        public Vector3 destination { get; set; }
        public float speed { get; set; } = 3.5f;
        public bool SetDestination(Vector3 target) { destination = target; return true; }

        public Vector3 desiredVelocity
        {
            get
            {
                var way = destination - transform.position;
                way.y = 0;
                return way.magnitude < 0.1f ? Vector3.zero : way.normalized * speed;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }
}
