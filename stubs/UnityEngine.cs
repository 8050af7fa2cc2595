// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events): only the members the plug-ins call,
// plus the host's part of running frames (Engine.Step). No rendering, no audio output, no physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public override string ToString() => $"{name} ({GetType().Name})";

        /// <summary>A destroyed GameObject gets no more messages, and its coroutines end.</summary>
        public static void Destroy(Object obj)
        {
            // Only a GameObject is marked, and at once; Destroy on a component does nothing in
            // this stub, while Unity removes that component, and Unity carries out any destruction
            // at the end of the current frame.
            if (obj is GameObject gameObject) gameObject.destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public bool destroyed { get; internal set; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adding a MonoBehaviour sends it Awake at once; Start follows on the next frame.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.behaviours.Add(behaviour);
                behaviour.Send("Awake");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// A message that no component handles is dropped silently here, while Unity's SendMessage
        /// with its default options logs an error when nothing receives it.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList()) behaviour.Send(methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>This object's components first, then its children's, depth first.</summary>
        public T[] GetComponentsInChildren<T>() =>
            transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        /// <summary>
        /// Position and rotation are plain stored values: setting or moving a parent never changes
        /// a child's in this stub, while in Unity they are world values that follow the parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = new Quaternion(0f, 0f, 0f, 1f);

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>A direct child by name, or null.</summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.name == name);

        internal IEnumerable<Transform> SelfAndDescendants() =>
            children.SelectMany(child => child.SelfAndDescendants()).Prepend(this);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>Runs the routine at once up to its first yield.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => routine.done = true;

        /// <summary>The method of that name, public or private, declared here or in a base class.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; type != null; type = type.BaseType)
            {
                var method = type.GetMethod(name, flags);
                if (method != null) return method;
            }
            return null;
        }

        internal void Send(string message, params object[] args) =>
            FindMethod(GetType(), message)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    public sealed class Coroutine
    {
        private readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private int resumeFrame;
        private float resumeTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Due => !done && !owner.gameObject.destroyed && Engine.frame >= resumeFrame && Time.time >= resumeTime;

        /// <summary>Runs to the next yield: null waits a frame, WaitForSeconds at least that long.</summary>
        internal void Resume()
        {
            if (!routine.MoveNext())
            {
                done = true;
                return;
            }
            resumeFrame = Engine.frame + 1;
            resumeTime = Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>The host's part of the engine: the game loop, one frame a call.</summary>
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;

        /// <summary>Sets Time, sends Start once and then Update to every live MonoBehaviour, then
        /// resumes the coroutines that are due.</summary>
        public static void Step(float seconds)
        {
            frame++;
            Time.deltaTime = seconds;
            Time.time += seconds;
            behaviours.RemoveAll(behaviour => behaviour.gameObject.destroyed);
            var live = behaviours.ToList();
            foreach (var behaviour in live.Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var behaviour in live.Where(behaviour => !behaviour.gameObject.destroyed)) behaviour.Send("Update");
            foreach (var coroutine in coroutines.ToList().Where(coroutine => coroutine.Due)) coroutine.Resume();
            coroutines.RemoveAll(coroutine => coroutine.done);
        }

        /// <summary>Forgets every object and sets the clock back, for a new scene.</summary>
        public static void Reset()
        {
            behaviours.Clear();
            coroutines.Clear();
            Time.time = 0f;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1E-05f ? this * (1f / magnitude) : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 Reflect(Vector3 direction, Vector3 normal) =>
            direction + normal * (-2f * (normal.x * direction.x + normal.y * direction.y + normal.z * direction.z));

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        /// <summary>Degrees about z, then x, then y.</summary>
        public static Quaternion Euler(Vector3 euler) =>
            Axis(euler.y, new Vector3(0f, 1f, 0f)) * Axis(euler.x, new Vector3(1f, 0f, 0f)) * Axis(euler.z, new Vector3(0f, 0f, 1f));

        private static Quaternion Axis(float degrees, Vector3 axis)
        {
            var half = degrees * (float)Math.PI / 360f;
            var s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color yellow => new Color(1f, 1f, 0f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);

        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);

        public override string ToString() => $"RGBA({r:F2}, {g:F2}, {b:F2}, {a:F2})";
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        public static float Range(float min, float max) => min + (float)source.NextDouble() * (max - min);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 point;
                do point = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (point.magnitude > 1f);
                return point;
            }
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine($"[Warning:Unity] {message}");
    }

    /// <summary>Unit mass and no simulation: every force is an impulse and the velocity stays.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque;
    }

    public enum ForceMode { Impulse }

    public class MeshRenderer : Component
    {
        public Material material { get; set; }
    }

    /// <summary>
    /// Shader.Find here builds a shader for any name, where Unity returns null for a name it cannot
    /// find.
    /// </summary>
    public class Shader : Object
    {
        internal string[] properties;

        /// <summary>"Standard" has a colour and an emission colour; any other shader neither.</summary>
        public static Shader Find(string name) => new Shader
        {
            name = name,
            properties = name == "Standard" ? new[] { "_Color", "_EmissionColor" } : new string[0],
        };
    }

    public enum MaterialGlobalIlluminationFlags { RealtimeEmissive }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors;
        private readonly HashSet<string> keywords;

        public Material(Shader shader)
        {
            this.shader = shader;
            colors = new Dictionary<string, Color>();
            keywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
            keywords = new HashSet<string>(source.keywords);
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        public Shader shader { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        public bool HasProperty(string property) => shader.properties.Contains(property);
        public void SetColor(string property, Color color) => colors[property] = color;
        public Color GetColor(string property) => colors.TryGetValue(property, out var color) ? color : default;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>Plays nothing aloud: it is playing for its clip's length after Play.</summary>
    public class AudioSource : Component
    {
        private float startedAt = float.NegativeInfinity;
        public AudioClip clip;

        public bool isPlaying => clip != null && Time.time < startedAt + clip.length;

        public void Play() => startedAt = Time.time;
    }

    public class Collision
    {
        public ContactPoint[] contacts;
    }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    public class AnimationCurve
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}
