// Stand-in for the game engine's object model (UnityEngine): not the engine, a plain host that lets
// the game's code run. See README, "Stand-ins".
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get; set; }
    }

    public class RectTransform : Transform
    {
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            _components.Add(transform);
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (c is T t) return t;
            return default;
        }
    }
}
