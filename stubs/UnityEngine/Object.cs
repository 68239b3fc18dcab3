// Stand-in for the Unity engine (not the engine itself): objects, the GameObject hierarchy and its
// components, as far as the launcher's scripts call them. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static Object Instantiate(Object original)
        {
            return original.Clone(null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return original.Clone(parent);
        }

        internal virtual Object Clone(Transform parent)
        {
            var copy = (Object)MemberwiseClone();
            copy.name = name + "(Clone)";
            return copy;
        }

        /// <summary>Destroys at once, where Unity waits for the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) obj.OnDestroyObject();
        }

        internal virtual void OnDestroyObject()
        {
            destroyed = true;
        }

        /// <summary>There is one scene and it is never unloaded, so every object survives already.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        readonly Transform mTransform;

        public GameObject(string name)
        {
            this.name = name;
            mTransform = new Transform { gameObject = this };
            all.Add(this);
        }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get; private set; } = true;

        internal bool activeInHierarchy
        {
            get { return activeSelf && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Unity sends OnEnable or OnDisable to the behaviours when activation changes; this
            // stub only stores the flag.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            // Awake and OnEnable run at once, even on an inactive object; Unity defers them until
            // the object is active.
            return (T)Attach((Component)Activator.CreateInstance(typeof(T), true));
        }

        Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            var behaviour = component as MonoBehaviour;
            if (behaviour != null) PlayerLoop.Awake(behaviour);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)components.Find(c => c is T);
        }

        /// <summary>By the component's class name.</summary>
        public Component GetComponent(string type)
        {
            return components.Find(c => c.GetType().Name == type);
        }

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name)
        {
            // Names are matched whole here, so a name with '/' is not taken as a hierarchy path as
            // Unity would take it.
            return all.Find(g => g.name == name && g.activeInHierarchy);
        }

        internal override Object Clone(Transform parent)
        {
            var copy = CloneTree(parent);
            copy.name = name + "(Clone)";
            return copy;
        }

        GameObject CloneTree(Transform parent)
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.mTransform.localPosition = mTransform.localPosition;
            copy.mTransform.localRotation = mTransform.localRotation;
            copy.mTransform.localScale = mTransform.localScale;
            copy.mTransform.parent = parent;
            foreach (var component in components)
            {
                // Each copied behaviour gets Awake before its children are cloned, so Awake sees a
                // partial tree; Unity runs Awake only after the whole clone exists.
                copy.Attach(component.Copy());
            }
            foreach (var child in mTransform.children.ToArray())
            {
                child.gameObject.CloneTree(copy.mTransform);
            }
            return copy;
        }

        internal override void OnDestroyObject()
        {
            if (destroyed) return;
            destroyed = true;
            foreach (var child in mTransform.children.ToArray())
            {
                child.gameObject.OnDestroyObject();
            }
            foreach (var component in components.ToArray())
            {
                component.OnDestroyObject();
            }
            mTransform.parent = null;
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component Copy()
        {
            // A shallow copy, so fields still point at objects of the original tree; Unity remaps
            // references that lie inside the cloned hierarchy.
            return (Component)MemberwiseClone();
        }

        internal override void OnDestroyObject()
        {
            if (destroyed) return;
            destroyed = true;
            gameObject.components.Remove(this);
            if (this is MonoBehaviour) PlayerLoop.Destroyed((MonoBehaviour)this);
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override Component Copy()
        {
            var copy = (MonoBehaviour)base.Copy();
            copy.started = false;
            return copy;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoop.StartCoroutine(this, routine);
        }
    }

    public class Transform : Component
    {
        Transform mParent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return mParent; }
            set
            {
                if (mParent != null) mParent.children.Remove(this);
                mParent = value;
                if (value != null) value.children.Add(this);
            }
        }

        /// <summary>A child by name, or a descendant by an "a/b/c" path; inactive ones too.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.Find(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }
    }
}
