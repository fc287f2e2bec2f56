// Stand-in for the engine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform): what the game's scripts call, run by the stand-in player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get { return objectName; } set { objectName = value; } }

        // A destroyed object compares equal to null, as the singletons' "_instance == null" expects.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// The name alone is returned in this stub, whereas Unity's ToString appends the type in
        /// parentheses, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Instantiate(original, null, true, position, rotation); }

        static T Instantiate<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            // Clones keep the source's name here, unlike Unity, which adds "(Clone)" to the copied
            // object's name.
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = Cloner.CloneTree(source, map);
            // The copied root is always made active in this stub, even when the original is
            // inactive; Unity gives the clone the original's own active state.
            clone.setActiveRaw(true);
            if (parent != null) clone.transform.setParentRaw(parent);
            if (place)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            return (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            if (obj) PlayerLoop.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            // Any object is accepted here, and its whole hierarchy is marked through its root;
            // Unity applies DontDestroyOnLoad only to root objects or their components, and warns
            // otherwise.
            var go = obj as GameObject ?? ((Component)obj).gameObject;
            go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        /// <summary>First component of the type on an active object, in creation order.</summary>
        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in GameObject.all)
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components)
                {
                    if (type.IsInstanceOfType(c)) return c;
                }
            }
            return null;
        }

    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        bool active = true;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            transform = componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            all.Add(this);
            foreach (var type in componentTypes.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        internal void setActiveRaw(bool value) { active = value; }

        /// <summary>Deactivating stops the coroutines below and sends OnDisable to them.</summary>
        public void SetActive(bool value)
        {
            if (value == active) return;
            var wasActive = activeInHierarchy;
            active = value;
            // Only deactivation has any effect here; Unity also sends OnEnable (and Awake, the
            // first time) to the behaviours below when an object is activated.
            if (wasActive && !value)
            {
                foreach (var behaviour in transform.selfAndDescendants().SelectMany(t => t.gameObject.components).OfType<MonoBehaviour>().ToList())
                {
                    behaviour.StopAllCoroutines();
                    if (behaviour.enabled) PlayerLoop.send(behaviour, "OnDisable");
                }
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this only stores the flag here, whereas Unity sends OnDisable or OnEnable when
        /// an active behaviour's enabled value changes.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.startCoroutine(this, routine); }

        /// <summary>Stops the coroutine of this behaviour that was started with routine.</summary>
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.root == routine).ToList()) c.stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines.ToList()) c.stop();
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
        public int childCount { get { return children.Count; } }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform newParent)
        {
            // World position and rotation are kept across the reparent but world scale is not,
            // while Unity's SetParent keeps world scale too by adjusting localScale.
            var p = position; var r = rotation;
            setParentRaw(newParent);
            position = p;
            rotation = r;
        }

        /// <summary>Reparents keeping the local values.</summary>
        internal void setParentRaw(Transform newParent)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            var siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        internal IEnumerable<Transform> selfAndDescendants()
        {
            yield return this;
            foreach (var child in children.ToList())
                foreach (var t in child.selfAndDescendants()) yield return t;
        }

        public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 TransformPoint(Vector3 point) { return position + rotation * Vector3.Scale(lossyScale, point); }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = Quaternion.Inverse(rotation) * (point - position);
            var s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }

        /// <summary>Turns around an axis of its own by angle degrees.</summary>
        public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
    }

    public class RectTransform : Transform { }

    /// <summary>Instantiate's copy: the object tree, the components' serialized fields, and
    /// references into the copied tree pointed at the copy.</summary>
    static class Cloner
    {
        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            var clone = cloneObjects(source, map, pairs);
            foreach (var pair in pairs) copyFields(pair.Key, pair.Value, map);
            return clone;
        }

        static GameObject cloneObjects(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.setActiveRaw(source.activeSelf);
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.components.Where(c => !(c is Transform)))
            {
                var copy = clone.AddComponent(component.GetType());
                map[component] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(component, copy));
            }
            foreach (var child in source.transform.children)
            {
                cloneObjects(child.gameObject, map, pairs).transform.setParentRaw(clone.transform);
            }
            return clone;
        }

        static void copyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            if (source is Behaviour) ((Behaviour)copy).enabled = ((Behaviour)source).enabled;
            bool script = source is MonoBehaviour;
            for (var type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Scripts keep only their serialized fields; the rest start from their initializers.
                    if (script && (field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))) continue;
                    if (field.IsInitOnly) continue;
                    field.SetValue(copy, remap(field.GetValue(source), map));
                }
            }
        }

        static object remap(object value, Dictionary<Object, Object> map)
        {
            Object mapped;
            if (value is Object && map.TryGetValue((Object)value, out mapped)) return mapped;
            if (value is Events.UnityEventBase) return ((Events.UnityEventBase)value).copy(v => remap(v, map));
            if (value is Array && typeof(Object).IsAssignableFrom(value.GetType().GetElementType()))
            {
                var array = (Array)((Array)value).Clone();
                for (int i = 0; i < array.Length; i++) array.SetValue(remap(array.GetValue(i), map), i);
                return array;
            }
            if (value is IList && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
            {
                var list = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in (IList)value) list.Add(remap(item, map));
                return list;
            }
            // Other values, including lists of strings or of serializable classes, are shared by
            // reference between the original and the clone, where Unity gives the clone its own
            // deep copy of serialized data.
            return value;
        }
    }
}
