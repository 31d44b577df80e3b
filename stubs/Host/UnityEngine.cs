// Stand-in for the Unity engine: objects, components, a 2D transform hierarchy (positions and
// scales, no rotation), the value types, PlayerPrefs and one frame of the player loop. Only what
// the plug-in calls, plus what the example needs to play the game. A RectTransform's anchors are
// taken to sit on its parent's pivot, so its anchoredPosition is its local position.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.Injection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Copies the object tree with its components under <paramref name="parent"/>.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = original.CopyUnder(parent);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>Takes a game object and its children out of the scene.</summary>
        public static void Destroy(Object obj)
        {
            // A component passed here stays attached, whereas Unity removes it. A game object
            // leaves the live list at once, not after the frame as in Unity, and it stays in its
            // parent's child list.
            if (obj is GameObject go) go.Remove();
        }
    }

    public class GameObject : Object
    {
        /// <summary>Every object in the scene, in creation order, for the player loop.</summary>
        internal static readonly List<GameObject> Live = new List<GameObject>();

        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        private GameObject()
        {
            Live.Add(this);
        }

        /// <summary>With typeof(RectTransform) among the components, it replaces the Transform.</summary>
        public GameObject(string name, params Type[] components) : this()
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public Transform transform { get; private set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// This only sets the flag; Unity would also send OnEnable or OnDisable to the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => _activeSelf = value;

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        private Component AddComponent(Type type)
        {
            Component component;
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
            {
                component = (Component)Activator.CreateInstance(type, true);
            }
            else if (ClassInjector.IsRegistered(type))
            {
                // An injected type wraps its native object through the IntPtr constructor.
                component = (Component)Activator.CreateInstance(type, IntPtr.Zero);
            }
            else
            {
                throw new InvalidOperationException($"{type.FullName} is not registered in IL2CPP");
            }
            // Unlike Unity, no Awake or OnEnable runs on the new component.
            Attach(component);
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(_components.OfType<T>());
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.Collect(found, includeInactive);
        }

        internal GameObject CopyUnder(Transform parent)
        {
            var copy = new GameObject { name = name, _activeSelf = _activeSelf };
            foreach (Component component in _components) copy.Attach(component.CopyFor(copy));
            copy.transform = (Transform)copy._components[0];
            copy.transform.SetParent(parent, false);
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.CopyUnder(copy.transform);
            return copy;
        }

        internal void Remove()
        {
            Live.Remove(this);
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.Remove();
        }

        internal IEnumerable<MonoBehaviour> Behaviours => _components.OfType<MonoBehaviour>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal virtual Component CopyFor(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Transform : Component
    {
        private List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
            // Only the world position is kept; Unity also adjusts the local scale and rotation so
            // that the world values stay the same.
            if (worldPositionStays) position = world;
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + Vector3.Scale(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parent == null ? point : parent.InverseTransformPoint(point);
            return Vector3.Divide(inParent - localPosition, localScale);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 inParent = parent == null ? vector : parent.InverseTransformVector(vector);
            return Vector3.Divide(inParent, localScale);
        }

        internal override Component CopyFor(GameObject owner)
        {
            var copy = (Transform)base.CopyFor(owner);
            copy._children = new List<Transform>();
            copy.parent = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>The rectangle in local space, placed around the pivot.</summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour()
        {
        }

        /// <summary>
        /// The pointer is ignored; under Il2CppInterop this constructor binds the wrapper to that
        /// native object.
        /// </summary>
        public MonoBehaviour(IntPtr ptr)
        {
        }
    }

    /// <summary>
    /// One frame of Unity's player loop: Update on every enabled behaviour of the live objects,
    /// then LateUpdate on them.
    /// </summary>
    public static class PlayerLoop
    {
        public static void RunFrame()
        {
            List<MonoBehaviour> live = GameObject.Live.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.Behaviours).Where(b => b.enabled).ToList();
            // Only Update and LateUpdate are sent. Start, Awake and Unity's other per-frame
            // messages are not, and behaviours are gathered once, so changes made during the frame
            // take effect only in the next one.
            Send(live, "Update");
            Send(live, "LateUpdate");
        }

        private static void Send(List<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.GetType()
                    .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                    ?.Invoke(behaviour, null);
            }
        }
    }

    public class Sprite : Object
    {
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        internal static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        public float yMax => y + height;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class ColorUtility
    {
        /// <summary>Parses "#RRGGBB" (opaque) and "#RRGGBBAA"; anything else is rejected.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            // Unity also accepts colour names such as "red" and the short #RGB and #RGBA forms;
            // this stub rejects them and leaves the colour at default.
            if (htmlString == null || !htmlString.StartsWith("#")) return false;
            string hex = htmlString.Substring(1);
            if ((hex.Length != 6 && hex.Length != 8)
                || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v))
            {
                return false;
            }
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            color = new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Abs(float f) => Math.Abs(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
    }

    /// <summary>The player's preferences, kept for the run.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> Ints = new Dictionary<string, int>();

        public static bool HasKey(string key) => Ints.ContainsKey(key);
        public static int GetInt(string key) => Ints.TryGetValue(key, out int value) ? value : 0;
        public static void SetInt(string key, int value) => Ints[key] = value;
    }
}
