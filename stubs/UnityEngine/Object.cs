// Stand-in for the Unity engine's objects: GameObject, components and the messages the engine sends
// them. Objects live in one static list; the scene and prefab files are not written, so each
// public or [SerializeField] GameObject or UI field left null gets a new child just before Awake.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal bool destroyed;

        public virtual string name { get; set; }

        // Like the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            return ReferenceEquals(a, b) || (a is null ? b.destroyed : b is null && a.destroyed);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static T FindObjectOfType<T>() where T : class
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : class
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
        }

        /// <summary>
        /// Only the source's own components are copied, shallowly, with no child objects, so fields
        /// still point at the source's children; Unity copies the whole hierarchy and redirects
        /// such references to the copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.active = false;
            copy.transform.parent = parent;
            foreach (Component component in source.components.Skip(1))
            {
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.SetActive(source.activeSelf);
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        /// <summary>
        /// Takes effect at once here, whereas Unity destroys objects at the end of the current
        /// frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component.Kill();
                component.gameObject.components.Remove(component);
                return;
            }
            GameObject gameObject = (GameObject)obj;
            if (gameObject.destroyed)
            {
                return;
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                Destroy(child.gameObject);
            }
            foreach (Component c in gameObject.components)
            {
                c.Kill();
            }
            gameObject.destroyed = true;
            gameObject.transform.parent = null;
            objects.Remove(gameObject);
        }

        /// <summary>
        /// Only sets a flag here; Unity moves the object into a separate scene so that scene loads
        /// leave it alone.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).kept = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool kept;
        public readonly Transform transform;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            objects.Add(this);
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
            {
                Refresh(!was);
            }
        }

        void Refresh(bool on)
        {
            foreach (Component c in components.ToArray())
            {
                c.Activate(on);
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.active)
                {
                    child.gameObject.Refresh(on);
                }
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy)
            {
                component.Activate(true);
            }
            return component;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal Component Clone()
        {
            Component clone = (Component)MemberwiseClone();
            clone.awoken = clone.started = false;
            return clone;
        }

        /// <summary>
        /// Sends Awake only; Start is not sent from here, while Unity calls it before a script's
        /// first Update.
        /// </summary>
        internal virtual void Activate(bool on)
        {
            if (on && !awoken)
            {
                awoken = true;
                Fill();
                Send("Awake");
            }
        }

        internal void Kill()
        {
            if (awoken)
            {
                if (gameObject.activeInHierarchy)
                {
                    Activate(false);
                }
                Send("OnDestroy");
            }
            destroyed = true;
        }

        void Fill()
        {
            for (Type t = GetType(); t != typeof(MonoBehaviour) && this is MonoBehaviour; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(this) == null
                        && (f.FieldType == typeof(GameObject) || f.FieldType.Namespace == "UnityEngine.UI"))
                    {
                        GameObject child = new GameObject(f.Name);
                        child.transform.parent = transform;
                        if (f.FieldType == typeof(Button))
                        {
                            child.AddComponent<Image>();
                            GameObject text = new GameObject("Text");
                            text.transform.parent = child.transform;
                            text.AddComponent<Text>();
                        }
                        f.SetValue(this, f.FieldType == typeof(GameObject) ? child : child.AddComponent(f.FieldType));
                    }
                }
            }
        }

        // Calls the named message, private ones too, and logs what it throws, as the engine does.
        internal void Send(string message, params object[] args)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, args.Select(a => a.GetType()).ToArray(), null);
                if (m != null)
                {
                    try
                    {
                        m.Invoke(this, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                    return;
                }
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>
        /// Matches direct children by name only; Unity also accepts a slash-separated path to a
        /// deeper descendant.
        /// </summary>
        public Transform Find(string n)
        {
            return children.FirstOrDefault(c => c.gameObject.name == n);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value && awoken && gameObject.activeInHierarchy)
                {
                    Send(value ? "OnEnable" : "OnDisable");
                }
                isEnabled = value;
            }
        }

        public bool isActiveAndEnabled
        {
            get { return isEnabled && gameObject.activeInHierarchy; }
        }

        internal override void Activate(bool on)
        {
            base.Activate(on);
            if (isEnabled)
            {
                Send(on ? "OnEnable" : "OnDisable");
            }
        }
    }
}
