// Stand-in for the game engine's object model (UnityEngine): objects, game objects and components.
// Written for this project's scripts; it draws nothing, it only keeps the state the scripts set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object; a destroyed object compares equal to null and is false.
    /// </summary>
    public class Object
    {
        private string objectName = string.Empty;

        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        private static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }

        public override string ToString()
        {
            // Gives the type's short name, as in "Cube (GameObject)", unlike Unity, which gives
            // the namespaced name, as in "Cube (UnityEngine.GameObject)".
            return name + " (" + GetType().Name + ")";
        }

        /// <summary>
        /// Destroys the object at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                Player.pendingDestroy.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
            {
                return;
            }

            if (obj is GameObject)
            {
                ((GameObject)obj).DestroyTree();
            }
            else if (obj is Component)
            {
                ((Component)obj).DestroyComponent();
            }
            else
            {
                obj.destroyed = true;
            }
        }

        /// <summary>
        /// A root object and its children survive scene loads; on a child it warns and does nothing.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target is Component ? ((Component)target).gameObject : target as GameObject;
            if (gameObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects: " + gameObject.name);
                return;
            }

            gameObject.persistent = true;
        }

        /// <summary>
        /// The first component of type T on an active object.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched, so asking for GameObject gives an empty array, unlike
            // Unity, which returns the active game objects.
            return Player.objects.ToList().Where(x => !x.destroyed && x.activeInHierarchy)
                .SelectMany(x => x.components).Where(x => !x.destroyed).OfType<T>().ToArray();
        }

        /// <summary>
        /// Copies a game object with its children and components; the copy wakes at once.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            // A component passed here throws InvalidCastException, unlike Unity, which copies the
            // component's game object and returns the copied component.
            GameObject source = (GameObject)original;
            var map = new Dictionary<Object, Object>();
            Player.building++;
            GameObject copy;
            try
            {
                copy = CloneTree(source, null, map);
            }
            finally
            {
                Player.building--;
            }

            foreach (Component component in map.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(MonoBehaviour) && type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Object value = field.GetValue(component) as Object;
                        if (!ReferenceEquals(value, null) && map.ContainsKey(value) && !(component is Transform))
                        {
                            field.SetValue(component, map[value]);
                        }
                    }
                }
            }

            Player.Wake(copy);
            return copy;
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // The copy keeps the source's name, unlike Unity, which appends "(Clone)".
            var copy = new GameObject(source.name);
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.isActive = source.isActive;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.CopyLocal(source.transform, parent);

            foreach (Component component in source.components)
            {
                if (component is Transform)
                {
                    continue;
                }

                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                clone.OnCopied();
                copy.components.Add(clone);
                map[component] = clone;
            }

            foreach (Transform child in source.transform)
            {
                CloneTree(child.gameObject, copy.transform, map);
            }

            return copy;
        }
    }

    /// <summary>
    /// An object of the scene: a transform, components and an active flag.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isActive = true;
        internal bool persistent;
        internal bool isPrefab;

        private readonly Transform ownTransform;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            ownTransform = new Transform();
            ownTransform.gameObject = this;
            this.components.Add(ownTransform);
            Player.Register(this);

            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return isActive; }
        }

        public bool activeInHierarchy
        {
            get { return isActive && (ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Activating wakes what has not woken yet and enables its behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            isActive = value;

            // Only an inactive-to-active change does anything here; SetActive(false) sends no
            // OnDisable, unlike Unity, which does.
            if (!wasActive && activeInHierarchy)
            {
                Player.Wake(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.type) == null)
                {
                    AddComponent(require.type);
                }
            }

            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);

            if (Player.building == 0 && activeInHierarchy)
            {
                Player.WakeComponent(component);
            }

            return component;
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(x => !x.destroyed && type.IsInstanceOfType(x));
        }

        public T GetComponent<T>()
        {
            return components.Where(x => !x.destroyed).OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.Where(x => !x.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// Components of this object and its children, depth first, this object first.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectComponents(list, includeInactive);
            return list.ToArray();
        }

        private void CollectComponents<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }

            list.AddRange(components.Where(x => !x.destroyed).OfType<T>());

            foreach (Transform child in ownTransform)
            {
                child.gameObject.CollectComponents(list, includeInactive);
            }
        }

        internal void DestroyTree()
        {
            if (destroyed)
            {
                return;
            }

            foreach (Transform child in ownTransform)
            {
                child.gameObject.DestroyTree();
            }

            foreach (Component component in components.ToList())
            {
                component.DestroyComponent();
            }

            destroyed = true;
            ownTransform.Detach();
            Player.objects.Remove(this);
        }
    }

    /// <summary>
    /// A part of a game object.
    /// </summary>
    public class Component : Object
    {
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

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>
        /// Resets the engine's own state of a fresh copy.
        /// </summary>
        internal virtual void OnCopied()
        {
        }

        internal virtual void DestroyComponent()
        {
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    /// <summary>
    /// A component that can be turned on and off.
    /// </summary>
    public class Behaviour : Component
    {
        private bool isEnabled = true;

        internal bool awoken;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                bool wasEnabled = isEnabled;
                isEnabled = value;

                // Only enabling sends a message; setting enabled to false sends no OnDisable,
                // unlike Unity, which does.
                if (!wasEnabled && value && awoken && gameObject.activeInHierarchy)
                {
                    Player.SendMessage(this, "OnEnable");
                }
            }
        }

        internal override void OnCopied()
        {
            awoken = false;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        /// <summary>
        /// Takes only one type, unlike Unity's RequireComponent, which also has constructors for
        /// two or three.
        /// </summary>
        public RequireComponent(Type type)
        {
            this.type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
