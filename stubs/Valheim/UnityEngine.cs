// Stand-in for Unity's engine (UnityEngine, TMPro): the plain object model that the plugin and the game's classes run on.
// Not Unity: no renderer, physics or frames; only what the plugin calls, doing what Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public enum KeyCode { None }

    public class Object
    {
        private static int s_nextID;
        private readonly int m_instanceID = ++s_nextID;
        private string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get => m_name; set => m_name = value; }

        public int GetInstanceID() => m_instanceID;

        public override string ToString() => name;

        // A destroyed object converts to false and equals null, as in Unity.
        public static implicit operator bool(Object obj) => obj is not null && !obj.m_destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj && this == obj;
        public override int GetHashCode() => m_instanceID;

        /// Clones the object's whole GameObject: each component's public fields are copied, references into the copied
        /// hierarchy point at the copies, the clone is named "<name>(Clone)" and its components wake.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copies = new Dictionary<Object, Object>();
            var clone = source.CloneHierarchy(copies);
            // Only public fields declared between the component's class and Component are copied,
            // and delegates are skipped; Unity instead copies the serialized state, which also
            // includes private fields marked SerializeField.
            foreach (var (from, to) in copies.Where(pair => pair.Key is Component).ToList())
                for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                        var value = field.GetValue(from);
                        field.SetValue(to, value is Object obj && copies.TryGetValue(obj, out var copy) ? copy : value);
                    }
            clone.name = source.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.Wake();
            return (T)copies[original];
        }

        /// Destroys at once: OnDestroy runs on each awake component, and the object and its children convert to false.
        public static void Destroy(Object obj)
        {
            // The object is destroyed on the spot, whereas Unity only marks it and destroys it at
            // the end of the current frame.
            if (!obj) return;
            if (obj is Component component)
            {
                component.gameObject.m_components.Remove(component);
                component.Destroyed();
                return;
            }
            var go = (GameObject)obj;
            foreach (var child in go.transform.m_children.ToList()) Destroy(child.gameObject);
            foreach (var each in go.m_components.ToList()) each.Destroyed();
            go.transform.parent = null;
            go.m_destroyed = true;
            GameObject.s_scene.Remove(go);
        }

        /// <summary>
        /// An object is found whenever its own activeSelf is true, even under an inactive parent;
        /// by default Unity leaves out objects that are inactive in the hierarchy.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            GameObject.s_scene.Where(go => go.activeSelf).SelectMany(go => go.m_components.Prepend<Object>(go)).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_scene = new();
        internal readonly List<Component> m_components = new();
        private readonly bool m_isAsset;

        public GameObject(string name = "") : this(name, false) { }

        /// An asset (loaded from a bundle) is outside the scene: its components do not wake and it is not found.
        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            m_isAsset = isAsset;
            m_components.Add(transform = new Transform { gameObject = this });
            if (!isAsset) s_scene.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            m_components.Add(component);
            Wake();
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() =>
            !activeSelf ? default : m_components.OfType<T>().Concat(transform.m_children.Select(child => child.gameObject.GetComponentInChildren<T>()))
                .FirstOrDefault(found => found != null);

        // Unity calls Awake once per component, when it is added to or activated in the scene.
        internal void Wake()
        {
            if (!activeSelf || m_isAsset || m_destroyed) return;
            foreach (var component in m_components.Where(c => !c.m_awake).ToList())
            {
                component.m_awake = true;
                component.Send("Awake");
            }
            foreach (var child in transform.m_children.ToList()) child.gameObject.Wake();
        }

        internal GameObject CloneHierarchy(Dictionary<Object, Object> copies)
        {
            var clone = new GameObject(name) { activeSelf = activeSelf };
            copies[this] = clone;
            copies[transform] = clone.transform;
            clone.transform.localPosition = transform.localPosition;
            foreach (var component in m_components.Where(c => c is not Transform))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObject = clone;
                clone.m_components.Add(copy);
                copies[component] = copy;
            }
            foreach (var child in transform.m_children) child.gameObject.CloneHierarchy(copies).transform.parent = clone.transform;
            return clone;
        }
    }

    public class Component : Object
    {
        internal bool m_awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T GetComponentInParent<T>()
        {
            for (var at = transform; at != null; at = at.parent)
                if (at.GetComponent<T>() is { } found) return found;
            return default;
        }

        /// Calls the message method (Awake, OnDestroy) that the component's class declares, as Unity does.
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

        internal void Destroyed()
        {
            if (m_awake) Send("OnDestroy");
            m_destroyed = true;
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new();
        private Transform m_parent;

        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            // Only adds the parent's position, ignoring its rotation and scale, which Unity
            // applies when it combines local and world positions.
            get => m_parent ? m_parent.position + localPosition : localPosition;
            set => localPosition = m_parent ? value - m_parent.position : value;
        }

        public Transform parent
        {
            get => m_parent;
            set
            {
                m_parent?.m_children.Remove(this);
                m_parent = value;
                value?.m_children.Add(this);
            }
        }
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

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

        public static float Distance(Vector3 a, Vector3 b)
        {
            var d = a - b;
            return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public class Sprite : Object { }

    public class Texture2D : Object { }

    public class SpriteRenderer : Component { }

    public class AnimationClip : Object { }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>
        /// Has a setter here, so a test can give a controller its clips; in Unity this property is
        /// read-only.
        /// </summary>
        public virtual AnimationClip[] animationClips { get; set; } = Array.Empty<AnimationClip>();
    }

    /// Runs a controller with some of its clips replaced: each override is kept by the clip it replaces.
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<AnimationClip, AnimationClip> m_overrides = new();

        public AnimatorOverrideController(RuntimeAnimatorController controller) => runtimeAnimatorController = controller;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[AnimationClip original]
        {
            get => m_overrides.GetValueOrDefault(original);
            set => m_overrides[original] = value;
        }

        public override AnimationClip[] animationClips =>
            runtimeAnimatorController.animationClips.Select(clip => this[clip] ?? clip).ToArray();
    }

    /// Keeps its controller and the parameters it is given.
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_parameters = new();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value) => m_parameters[name] = value;
        public void SetFloat(string name, float value) => m_parameters[name] = value;
        public bool GetBool(string name) => m_parameters.GetValueOrDefault(name) is true;
        public float GetFloat(string name) => m_parameters.GetValueOrDefault(name) as float? ?? 0f;
    }

    /// A loaded bundle: each asset asked for is a blank one of that name (the art can't be had), the same one each time.
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> m_assets = new();

        /// <summary>
        /// The stream is never read and an empty bundle is returned, while Unity loads the bundle's
        /// contents from it.
        /// </summary>
        public static AssetBundle LoadFromStream(System.IO.Stream stream) => new();

        public T LoadAsset<T>(string name) where T : Object
        {
            if (m_assets.TryGetValue(name, out var asset)) return asset as T;
            // Any name gives a new blank asset, while Unity returns null for a name that is not in
            // the bundle.
            asset = typeof(T) == typeof(GameObject) ? new GameObject(name, true) : (Object)Activator.CreateInstance<T>();
            asset.name = name;
            return (T)(m_assets[name] = asset);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
