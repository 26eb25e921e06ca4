// Stand-in for the game engine's object model (UnityEngine.Object, GameObject, Component, Behaviour):
// a working hierarchy of objects and components; a destroyed object compares equal to null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;

        // Set once the object has been destroyed: from then on it compares equal to null.
        internal bool m_destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value;

        public override string ToString() => m_destroyed ? "null" : $"{name} ({GetType().FullName})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.m_destroyed;
            bool yNull = y is null || y.m_destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !(exists is null) && !exists.m_destroyed;

        // --- Destroying ---

        /// <summary>Destroys the object at the end of the current frame (or after t seconds).</summary>
        public static void Destroy(Object obj, float t = 0f) => EngineHost.ScheduleDestroy(obj, t);

        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_scene = SceneManagement.SceneManager.DontDestroyOnLoadScene;
        }

        // --- Instantiating ---

        public static Object Instantiate(Object original) => Objects.Clone(original, null, false, null, null);

        // The third parameter is the engine's instantiateInWorldSpace; it is named worldPositionStays here
        // because the game passes it by that name (same meaning: keep the world position).
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays = false) =>
            Objects.Clone(original, parent, worldPositionStays, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Objects.Clone(original, null, true, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Objects.Clone(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        // --- Finding ---

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        /// <summary>Scene files are not written: a MonoBehaviour that no live object holds is taken to be
        /// placed in the scene, as a placeholder (see Placeholders.PlacedInScene).</summary>
        public static Object FindObjectOfType(Type type) => Objects.FindAll(type).FirstOrDefault() ?? Placeholders.PlacedInScene(type);

        public static T[] FindObjectsOfType<T>() where T : Object => Objects.FindAll(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type) => Objects.FindAll(type).ToArray();

        internal Object CloneShallow() => (Object)MemberwiseClone();
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        internal override string GetName() => m_gameObject?.name;
        internal override void SetName(string value)
        {
            if (m_gameObject != null) m_gameObject.name = value;
        }

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set => EngineHost.SetEnabled(this, value);
        }

        public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        // An asset (a prefab from Resources or an AssetBundle): not part of any scene, gets no messages.
        internal bool m_isAsset;
        // Made from a placeholder prefab: see Placeholders.
        internal bool m_placeholder;
        // The scene of a root object; children belong to their root's scene.
        internal SceneManagement.Scene m_scene;

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any integer is kept as the layer here; Unity only accepts layers 0 to 31 and logs an
        /// error for others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag, and CompareTag only compares strings; Unity throws when
        /// an undefined tag is set and reports an error when one is compared.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var type in components) AddComponent(type);
        }

        internal GameObject(string name, bool asset, bool rectTransform = false)
        {
            this.name = name;
            m_isAsset = asset;
            transform = rectTransform ? new RectTransform() : new Transform();
            transform.m_gameObject = this;
            m_components.Add(transform);
            if (!asset)
            {
                m_scene = SceneManagement.SceneManager.GetActiveScene();
                Objects.Register(this);
            }
        }

        public SceneManagement.Scene scene => transform.root.gameObject.m_scene;

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.m_activeSelf) return false;
                }
                return !m_destroyed;
            }
        }

        public void SetActive(bool value) => EngineHost.SetActive(this, value);

        public bool CompareTag(string tag) => this.tag == tag;

        // --- Components ---

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => Objects.AddComponent(this, componentType);

        internal void ReplaceTransform(Transform replacement)
        {
            var old = transform;
            replacement.m_gameObject = this;
            replacement.CopyFrom(old);
            m_components[0] = replacement;
            transform = replacement;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        /// <summary>
        /// Where no live component matches, the result comes from Placeholders.AddAsked rather than
        /// being null as in Unity; the generic GetComponent&lt;T&gt; goes through here too.
        /// </summary>
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
            {
                if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            }
            return Placeholders.AddAsked(this, type);
        }

        /// <summary>
        /// Unlike GetComponent here, no placeholder is made, so this can return false where
        /// GetComponent returns a component; in Unity the two always agree.
        /// </summary>
        public bool TryGetComponent<T>(out T component)
        {
            component = default;
            foreach (var c in m_components)
            {
                if (c is T t && !c.m_destroyed)
                {
                    component = t;
                    return true;
                }
            }
            return false;
        }

        public T[] GetComponents<T>() => m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();

        public Component[] GetComponents(Type type) => m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        /// <summary>
        /// As with GetComponent, a miss gives a placeholder from Placeholders.AddAsked instead of
        /// Unity's null when the object is active, is an asset, or includeInactive is set.
        /// </summary>
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var found = InChildren(type, includeInactive).FirstOrDefault();
            return found ?? (includeInactive || activeInHierarchy || m_isAsset ? Placeholders.AddAsked(this, type) : null);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

        public Component GetComponentInParent(Type type) => InParents(type, false).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => InParents(typeof(T), includeInactive).Cast<T>().ToArray();

        private IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !m_isAsset) yield break;
            foreach (var c in m_components)
            {
                if (type.IsInstanceOfType(c) && !c.m_destroyed) yield return c;
            }
            foreach (var child in transform.m_children.ToArray())
            {
                if (!includeInactive && !child.gameObject.m_activeSelf) continue;
                foreach (var c in child.gameObject.InChildren(type, includeInactive)) yield return c;
            }
        }

        private IEnumerable<Component> InParents(Type type, bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy && !m_isAsset) continue;
                foreach (var c in t.gameObject.m_components)
                {
                    if (type.IsInstanceOfType(c) && !c.m_destroyed) yield return c;
                }
            }
        }
    }

    /// <summary>The object registry, components, cloning and searching behind Object and GameObject.</summary>
    internal static class Objects
    {
        // Every live scene object, in creation order.
        private static readonly List<GameObject> s_all = new List<GameObject>();

        internal static void Register(GameObject go) => s_all.Add(go);
        internal static void Unregister(GameObject go) => s_all.Remove(go);
        internal static GameObject[] All => s_all.ToArray();

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var go in s_all.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (var c in go.m_components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.m_destroyed) yield return c;
                }
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException($"Cannot add a component of type {type}.");
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(go.transform)) return go.transform;
                go.ReplaceTransform((Transform)Activator.CreateInstance(type, true));
                return go.transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && go.TryGetComponentOfType(needed) == null) AddComponent(go, needed);
                }
            }
            if (NeedsRectTransform(type) && !(go.transform is RectTransform)) go.ReplaceTransform(new RectTransform());

            // The DisallowMultipleComponent attribute is not checked here, so a second such
            // component is added where Unity refuses it.
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = go;
            go.m_components.Add(component);
            if (go.m_placeholder) Placeholders.FillFields(component);
            EngineHost.ComponentAdded(component);
            return component;
        }

        private static Component TryGetComponentOfType(this GameObject go, Type type) =>
            go.m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_destroyed);

        // User-interface components live on RectTransforms, as the engine arranges it.
        private static bool NeedsRectTransform(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (t.Namespace == "UnityEngine.UI" || t.Namespace == "TMPro" || t.Namespace == "UnityEngine.EventSystems") return true;
            }
            return false;
        }

        // --- Instantiate ---

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                // An object that is neither a GameObject nor a Component gets a member-wise copy,
                // so its list, array and class fields are shared with the original; Unity copies
                // their serialized data instead.
                var copy = original.CloneShallow();
                copy.m_destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(sourceGo, map);
            root.name = sourceGo.name + "(Clone)";
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }

            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            if (parent != null) root.transform.SetParent(parent, worldPositionStays || position.HasValue);

            EngineHost.Awaken(root);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false, source.transform is RectTransform);
            map[source] = go;
            go.layer = source.layer;
            go.tag = source.tag;
            go.m_activeSelf = source.m_activeSelf;
            go.m_placeholder = source.m_placeholder;
            go.transform.CopyFrom(source.transform);
            map[source.transform] = go.transform;
            foreach (var c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
                go.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.m_children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.AttachTo(go.transform);
            }
            return go;
        }

        // Copies the serialized fields (public or [SerializeField]) as the engine does; references into
        // the copied tree point at the copies.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Every public or [SerializeField] field is copied, whatever its type. Unity leaves
            // fields of types it cannot serialize, such as a Dictionary, at their default in the
            // clone, while here the clone shares the original's instance.
            foreach (var field in SerializedFields(from.GetType()))
            {
                field.SetValue(to, CopyValue(field.GetValue(from), map));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case string _:
                    return value;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
            }
            var type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (var item in (System.Collections.IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = Activator.CreateInstance(type);
                CopyFields(value, copy, map);
                return copy;
            }
            // Structs and any other values come back unchanged, so references to tree objects held
            // inside a struct keep pointing at the originals, where Unity points them at the
            // copies.
            return value;
        }

        private static readonly Dictionary<Type, FieldInfo[]> s_serializedFields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (s_serializedFields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    // The stand-in's own components keep their state in private fields: all of it is copied.
                    bool standIn = t.Assembly == typeof(Object).Assembly;
                    if (standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                }
            }
            return s_serializedFields[type] = list.ToArray();
        }
    }
}
