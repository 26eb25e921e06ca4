// TEMPORARY stand-in bridge (UnityEngine): the few object-model members that the
// rendering/UI/audio stand-ins use and that Object.cs (another helper's file) does not declare yet. Delete this file as soon as those files land; nothing else refers to it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Input
    {
        public static string inputString => "";
    }

    public static class Time
    {
        public static float time => 0f;
        public static float unscaledTime => 0f;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Debug
    {
        public static void LogException(Exception e) => Console.WriteLine(e);
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class ScriptableObject : Object { }

    public static class Placeholders
    {
        public static bool IsPlaceholder(GameObject go) => false;
    }

    public static class PendingBridge
    {
        extension(Object o)
        {
            public static bool operator !(Object x) => x is null;
        }

        extension(Component c)
        {
            public T[] GetComponents<T>() => Array.Empty<T>();
            public T AddComponentPending<T>() where T : Component, new() => new T();
        }

        extension(Behaviour b)
        {
            public bool isActiveAndEnabled => b.enabled;
        }

        extension(Transform t)
        {
            public int childCount => 0;
            public Transform GetChild(int index) => null;
            public Quaternion rotation { get => Quaternion.identity; set { } }
            public Vector3 InverseTransformPoint(Vector3 p) => p - t.position;
            public Vector3 TransformPoint(Vector3 p) => p + t.position;
            public Vector3 TransformDirection(Vector3 d) => d;
            public Matrix4x4 worldToLocalMatrix => Matrix4x4.identity;
        }

        extension(RectTransform t)
        {
            public Rect rect => default;
            public Vector2 sizeDelta { get => default; set { } }
            public Vector2 anchoredPosition { get => default; set { } }
            public Vector2 anchorMin { get => default; set { } }
            public Vector2 anchorMax { get => default; set { } }
            public Vector2 pivot { get => default; set { } }
        }

        extension(GameObject g)
        {
            public bool activeInHierarchy => true;
            public T[] GetComponents<T>() => Array.Empty<T>();
            public T AddComponent<T>() where T : Component, new() => new T();
        }
    }
}
