// Stand-in for the game engine's asset loading (UnityEngine Resources, AssetBundle, ScriptableObject):
// there is no art, so every path gives a blank placeholder of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Placeholder prefabs. Resources.Load and AssetBundle.LoadAsset give a placeholder GameObject for any
    /// path; objects instantiated from it (and their children) are placeholders too. On a placeholder:
    /// - AddComponent fills the component's engine-object fields that a prefab would have set in the
    ///   editor (public or [SerializeField] fields of Component/GameObject/Sprite/Material/... types, and
    ///   lists, arrays, strings and serializable classes as the engine's loading makes them) with blank
    ///   placeholder objects of the field's type. So a framework (e.g. a ViewSystem spawning a view from a
    ///   prefab) only adds the view component to the instance with AddComponent: nothing more to call.
    /// - GetComponent/GetComponentInChildren of a concrete component type that is not there adds it, or the
    ///   subclass of it that the prefab is named after (the prefab is taken to hold whatever the code
    ///   expects of it).
    /// Objects not made from placeholder prefabs never get either.
    /// </summary>
    public static class Placeholders
    {
        private const int MaxDepth = 3;
        private static int s_depth;

        /// <summary>Whether the object was made from a placeholder prefab.</summary>
        public static bool IsPlaceholder(GameObject go) => go != null && go.m_placeholder;

        internal static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name, true, true);
            go.m_placeholder = true;
            return go;
        }

        /// <summary>A scene-placed object the code finds by type (e.g. a view the scene file holds): a
        /// placeholder object in the active scene with the behaviour added. Null for other types.</summary>
        internal static Object PlacedInScene(Type type)
        {
            if (type.IsAbstract || !typeof(MonoBehaviour).IsAssignableFrom(type)) return null;
            var go = new GameObject(type.Name, false);
            go.m_placeholder = true;
            return go.AddComponent(type);
        }

        internal static Component AddAsked(GameObject go, Type type)
        {
            if (!go.m_placeholder || go.m_destroyed || type.IsInterface || !typeof(Component).IsAssignableFrom(type)) return null;
            type = Named(go.name.Replace("(Clone)", ""), type) ?? Concrete(type);
            if (type == null || s_notCarried.Any(t => t.IsAssignableFrom(type))) return null;
            return go.AddComponent(type);
        }

        private static readonly List<Type> s_notCarried = new List<Type>();

        /// <summary>A component the game's prefabs carry only where something supplied it (e.g. a mod's
        /// bundle): a placeholder does not add one when asked for it.</summary>
        public static void NotCarried<T>() where T : Component
        {
            s_notCarried.Add(typeof(T));
        }

        private static readonly Dictionary<Type, Action<Component>> s_contents = new Dictionary<Type, Action<Component>>();

        /// <summary>What the game's prefabs holding a T carry where the code reads it by name or index
        /// (named children, list entries), which a blank cannot guess: applied to a T (or subclass) on a
        /// placeholder after its blank filling. A second call for the same T replaces the first.</summary>
        public static void Contents<T>(Action<T> fill) where T : Component
        {
            s_contents[typeof(T)] = c => fill((T)c);
        }

        /// <summary>Fills the empty serialized fields of a component on a placeholder with blanks, then
        /// the contents given for its type.</summary>
        public static void FillFields(Component component)
        {
            if (s_depth >= MaxDepth) return;
            s_depth++;
            try
            {
                Fill(component, component.gameObject);
                foreach (var kv in s_contents)
                {
                    if (kv.Key.IsInstanceOfType(component)) kv.Value(component);
                }
            }
            finally
            {
                s_depth--;
            }
        }

        private static void Fill(object target, GameObject owner)
        {
            foreach (var field in Objects.SerializedFields(target.GetType()))
            {
                if (field.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                var current = field.GetValue(target);
                if (current is Object o ? o != null : current != null) continue;
                var blank = Blank(field.FieldType, field.Name, owner);
                if (blank != null) field.SetValue(target, blank);
            }
        }

        private static object Blank(Type type, string name, GameObject owner)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    var child = new GameObject(name, owner.m_isAsset, true);
                    child.m_placeholder = true;
                    child.transform.AttachTo(owner.transform);
                    if (type == typeof(GameObject)) return child;
                    var concrete = Concrete(type, true);
                    return concrete == null ? null : child.AddComponent(concrete);
                }
                return CreateBlank(type, name);
            }
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var value = Activator.CreateInstance(type);
                Fill(value, owner);
                return value;
            }
            return null;
        }

        private static readonly Dictionary<Assembly, ILookup<string, Type>> s_typesByName = new Dictionary<Assembly, ILookup<string, Type>>();

        // The type or subclass of it (in the type's own assembly) that the prefab's name names: a prefab
        // named after a subclass holds that subclass (e.g. a "BlkTimelineLine" asked for its BlkHorizontal).
        private static Type Named(string name, Type type)
        {
            if (!s_typesByName.TryGetValue(type.Assembly, out var types))
            {
                s_typesByName[type.Assembly] = types = type.Assembly.GetTypes().ToLookup(t => t.Name);
            }
            return types[name].FirstOrDefault(t => !t.IsAbstract && type.IsAssignableFrom(t));
        }

        private static readonly Dictionary<Type, Type> s_concrete = new Dictionary<Type, Type>();

        // The type itself, or for an abstract type its first concrete subclass in the type's own assembly:
        // the stand-in's for an engine type; for another type only where a prefab's field holds it.
        private static Type Concrete(Type type, bool forField = false)
        {
            if (!type.IsAbstract) return type;
            if (type.Assembly != typeof(Object).Assembly && !forField) return null;
            if (s_concrete.TryGetValue(type, out var found)) return found;
            found = type.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && type.IsAssignableFrom(t));
            return s_concrete[type] = found;
        }

        /// <summary>A blank asset (Sprite, Material, Texture2D, ScriptableObject ...) of the given type.</summary>
        internal static Object CreateBlank(Type type, string name)
        {
            if (type == typeof(GameObject) || type == typeof(Object)) return NewPrefab(name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                var concrete = Concrete(type);
                return concrete == null ? null : NewPrefab(name).AddComponent(concrete);
            }
            var concreteType = Concrete(type);
            if (concreteType == null) return null;
            Object blank;
            if (concreteType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                blank = (Object)Activator.CreateInstance(concreteType, true);
            }
            else if (concreteType.GetConstructor(new[] { typeof(int), typeof(int) }) != null)
            {
                // A texture: one blank pixel.
                blank = (Object)Activator.CreateInstance(concreteType, 1, 1);
            }
            else
            {
                blank = (Object)RuntimeHelpers.GetUninitializedObject(concreteType);
            }
            blank.name = name;
            return blank;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> s_loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_loaded.TryGetValue((path, systemTypeInstance), out var loaded) && loaded != null) return loaded;
            var name = Path.GetFileName(path);
            return s_loaded[(path, systemTypeInstance)] = Placeholders.CreateBlank(systemTypeInstance, name);
        }

        // Folders of placeholders hold nothing.
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];

        public static Object[] LoadAll(string path) => new Object[0];

        public static void UnloadUnusedAssets() { }
    }

    /// <summary>A placeholder bundle: it lists no assets, and any asset asked of it is a blank placeholder.</summary>
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) => new AssetBundle { name = path };

        public static AssetBundle LoadFromStream(Stream stream) => new AssetBundle();

        public static AssetBundle LoadFromMemory(byte[] binary) => new AssetBundle();

        public string[] GetAllAssetNames() => new string[0];

        public bool Contains(string name) => false;

        public Object LoadAsset(string name) => Resources.Load(name);

        public T LoadAsset<T>(string name) where T : Object => Resources.Load<T>(name);

        public Object LoadAsset(string name, Type type) => Resources.Load(name, type);

        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object => new T[0];

        public T[] LoadAllAssets<T>() where T : Object => new T[0];

        public void Unload(bool unloadAllLoadedObjects) => m_destroyed = true;
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
