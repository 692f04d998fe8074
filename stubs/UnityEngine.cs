/*
 * Stand-in for the Unity engine, which can't be had here: only what the plug-in, example/ and tests/
 * call, behaving as the code expects of the engine, with no rendering. Objects live in one scene;
 * Engine.Frame runs a frame (Start, Update, a step of each coroutine, then Time.time moves on).
 * Every object's transform is a RectTransform, so GetComponent<RectTransform>() works on UI objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        static bool Dead(Object o) => o is null || o.destroyed;

        /// <summary>
        /// As in the engine, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Removes an object with its children, or a component, at once or after t seconds.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            // Unlike Unity, which always delays destruction until after the current Update loop,
            // this stub destroys at once when t is zero, so a destroyed object reads as null in
            // the very next line.
            if (t > 0f)
                Engine.doomed.Add((obj, Time.time + t));
            else if (obj != null)
                obj.Kill();
        }

        internal virtual void Kill() => destroyed = true;

        /// <summary>
        /// There is one scene, so nothing is ever unloaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = Attach(new RectTransform());
            all.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Unity treats a name containing a slash as a path through the hierarchy, but this stub
        /// only compares the whole name, so a path such as "A/B" finds nothing.
        /// </summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Runs Awake and then OnEnable at once, as the engine does for an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            if (component is Behaviour behaviour && activeInHierarchy)
            {
                behaviour.Call("Awake");
                if (!behaviour.destroyed)
                    behaviour.Call("OnEnable");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Unity's GetComponentsInChildren() skips inactive objects by default, but this stub also
        /// returns components on inactive children.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
                Notify(value);
        }

        /// <summary>
        /// Runs OnEnable or OnDisable on the enabled behaviours here and in the active children.
        /// </summary>
        void Notify(bool on)
        {
            foreach (Behaviour behaviour in components.OfType<Behaviour>().Where(b => b.enabled).ToList())
                behaviour.Call(on ? "OnEnable" : "OnDisable");
            foreach (Transform child in transform)
                if (child.gameObject.activeSelf)
                    child.gameObject.Notify(on);
        }

        internal override void Kill()
        {
            if (activeInHierarchy)
                Notify(false);
            activeSelf = false;
            foreach (Transform child in transform)
                child.gameObject.Kill();
            transform.SetParent(null);
            components.ForEach(c => c.destroyed = true);
            all.Remove(this);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        /// <summary>
        /// Destroying an enabled behaviour in Unity runs OnDisable and OnDestroy, but this stub
        /// calls neither, either here or from GameObject.Kill.
        /// </summary>
        internal override void Kill()
        {
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value && gameObject.activeInHierarchy)
                    Call(value ? "OnEnable" : "OnDisable");
                isEnabled = value;
            }
        }

        /// <summary>
        /// Calls a message method such as Awake or Update, public or not, as the engine finds them.
        /// An exception is logged and the frame goes on.
        /// </summary>
        internal void Call(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// The first step runs at once; Engine.Frame runs one more step each frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // In Unity a coroutine stops when its object is destroyed or deactivated and
            // StartCoroutine returns a Coroutine; in this stub it returns nothing and the step
            // goes on in Engine.Frame whatever happens to the behaviour.
            if (routine.MoveNext())
                Engine.routines.Add(routine);
        }
    }

    /// <summary>
    /// The stand-in's own frame loop, in place of the engine's player loop.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<IEnumerator> routines = new List<IEnumerator>();
        internal static readonly List<(Object target, float at)> doomed = new List<(Object, float)>();

        public static void Frame(float seconds = 1f / 60f)
        {
            foreach (MonoBehaviour behaviour in GameObject.all.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()))
            {
                if (behaviour.destroyed || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy)
                    continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
                behaviour.Call("Update");
            }
            foreach (IEnumerator routine in routines.ToList())
                if (!routine.MoveNext())
                    routines.Remove(routine);
            Time.time += seconds;
            foreach (var doom in doomed.Where(d => d.at <= Time.time).ToList())
            {
                doomed.Remove(doom);
                Object.Destroy(doom.target);
            }
        }

        /// <summary>
        /// Destroys every object and stops every coroutine; Time.time goes on.
        /// </summary>
        public static void Clear()
        {
            GameObject.all.Where(g => g.transform.parent == null).ToList().ForEach(g => Object.Destroy(g));
            routines.Clear();
            doomed.Clear();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localEulerAngles { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// The parent's position plus localPosition: there is no rotation or scale here.
        /// </summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta, anchorMin, anchorMax, pivot, anchoredPosition;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Unity's Camera.main needs the MainCamera tag, which this stub ignores: the first enabled
        /// camera on an active object is taken.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Font : Object
    {
        /// <summary>
        /// The size argument is ignored and only the name is kept.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };
    }

    public class Material : Object { }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public class AsyncOperation { }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public enum AudioType { UNKNOWN, AIFF, MPEG, OGGVORBIS, WAV }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static string dataPath => Folder("Data");

        public static string persistentDataPath => Folder("PersistentData");

        static string Folder(string name) => Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, name)).FullName;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static float Repeat(float t, float length) => Math.Min(Math.Max(t - (float)Math.Floor(t / length) * length, 0f), length);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => default;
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

        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);

        public static Color HSVToRGB(float H, float S, float V)
        {
            float sector = H * 6f, f = sector - (float)Math.Floor(sector);
            float p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
            switch ((int)Math.Floor(sector) % 6)
            {
                case 0: return new Color(V, t, p);
                case 1: return new Color(q, V, p);
                case 2: return new Color(p, V, t);
                case 3: return new Color(p, q, V);
                case 4: return new Color(t, p, V);
                default: return new Color(V, p, q);
            }
        }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color) => $"{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}";

        static int Byte(float value) => (int)Math.Round(Math.Min(Math.Max(value, 0f), 1f) * 255f);
    }
}
