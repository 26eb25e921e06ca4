// TEMPORARY stand-in bridge (UnityEngine): the few maths and object-model members that the
// rendering/UI/audio stand-ins use and that Math.cs and Object.cs (other helpers' files) do not
// declare yet. Delete this file as soon as those files land; nothing else refers to it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Vector4 zero => default;
    }

    public struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
        public float xMin => x;
        public float xMax => x + width;
        public float yMax => y + height;
        public float yMin => y;
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public class Gradient { }
    public class AnimationCurve { }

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

    public static class PendingBridge
    {
        extension(Vector2)
        {
            public static Vector2 zero => default;
            public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
            public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
            public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        }

    }

    public static class PendingBridge3
    {
        extension(Vector3)
        {
            public static Vector3 zero => default;
            public static Vector3 forward => new Vector3(0, 0, 1);
            public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
            public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
            public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        }

        extension(Vector3 v)
        {
            public float magnitude => (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
            public Vector3 normalized
            {
                get
                {
                    float m = (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
                    return m > 1e-5f ? v / m : default;
                }
            }
        }

        extension(Color c)
        {
            public static Color clear => default;
            public static Color black => new Color(0, 0, 0, 1);
        }

        extension(Matrix4x4)
        {
            public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => a;
            public static Matrix4x4 Scale(Vector3 s) => new Matrix4x4 { m00 = s.x, m11 = s.y, m22 = s.z, m33 = 1 };
        }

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
