/*
 * Stand-in for the Unity engine (UnityEngine), which can't be had here: objects, their hierarchy and
 * their components kept in memory, and MonoBehaviour messages sent by name, as Unity sends them.
 * Engine.Frame does the player loop's part: Start once, then LateUpdate, each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        private bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        // Unity treats a destroyed object as null, in conditions and in comparisons.
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj && this == obj;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// This stub destroys the object at once, while Unity waits until the end of the current
        /// frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj) obj.Release();
        }

        /// <summary>
        /// Copies a GameObject with its children, at the position, under the parent.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            // In this stub, only the hierarchy, layer and active flag are copied, and every copied
            // child gets "(Clone)" too; Unity copies each component with its field values and
            // renames only the root.
            GameObject copy = ((GameObject)(Object)original).Copy(parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return (T)(Object)copy;
        }

        internal virtual void Release() => destroyed = true;
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            // Behaviours that were added while inactive wake once their object becomes active.
            if (!wasActive && activeInHierarchy)
                foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>()) behaviour.Wake();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform step = transform; step; step = step.parent)
            {
                T component = step.gameObject.GetComponent<T>();
                if (component != null) return component;
            }
            return default;
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform) child.gameObject.Collect(found, includeInactive);
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy) behaviour.Wake();
        }

        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject(name + "(Clone)", transform.GetType()) { layer = layer, activeSelf = activeSelf };
            copy.transform.SetParent(parent);
            foreach (Transform child in transform)
                child.gameObject.Copy(copy.transform).transform.position = child.position;
            return copy;
        }

        internal override void Release()
        {
            // Children and components go first, so their OnDestroy still sees a live object.
            foreach (Transform child in transform) Destroy(child.gameObject);
            foreach (Component component in components.ToArray()) component.Release();
            transform.SetParent(null);
            base.Release();
        }

        internal void Remove(Component component) => components.Remove(component);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void Release()
        {
            gameObject.Remove(this);
            base.Release();
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }

        /// <summary>
        /// This stub ignores worldPositionStays, and position never changes on reparenting; in
        /// Unity, passing false keeps the local position, which moves the object in the world.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Finds a child by name, or a descendant by a path of names such as "Animation/Image".
        /// </summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found.children.Find(child => child.name == part);
                if (!found) return null;
            }
            return found;
        }

        // A snapshot, so that callers may reparent or destroy children while walking them.
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// These are independent fields in this stub; in Unity, offsetMin and offsetMax are derived
        /// from the anchors, pivot, anchoredPosition and sizeDelta, so setting one changes the
        /// others.
        /// </summary>
        public Vector2 anchorMin, anchorMax, anchoredPosition, sizeDelta, offsetMin, offsetMax;
    }

    public class MonoBehaviour : Component
    {
        private static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        private bool awoken;
        private bool started;

        internal void Wake()
        {
            if (awoken) return;
            awoken = true;
            live.Add(this);
            Send("Awake");
        }

        internal override void Release()
        {
            // Only a behaviour that woke is told that it is destroyed.
            if (awoken) Send("OnDestroy");
            live.Remove(this);
            base.Release();
        }

        internal static void RunFrame()
        {
            // Behaviours made during this frame's Start calls start on the next frame.
            foreach (MonoBehaviour behaviour in live.ToArray())
            {
                if (!behaviour || behaviour.started || !behaviour.gameObject.activeInHierarchy) continue;
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (MonoBehaviour behaviour in live.ToArray())
                if (behaviour && behaviour.started && behaviour.gameObject.activeInHierarchy) behaviour.Send("LateUpdate");
        }

        private void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    /// <summary>
    /// Stand-in only: the engine's frames, which the host program drives here.
    /// </summary>
    public static class Engine
    {
        public static void Frame(float seconds)
        {
            Time.unscaledTime += seconds;
            MonoBehaviour.RunFrame();
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }
}
