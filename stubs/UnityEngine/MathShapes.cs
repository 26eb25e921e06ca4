// Stand-in for the game engine's shapes (UnityEngine Rect, RectOffset, Bounds, Plane, Ray): computed for real.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        float _x, _y, _width, _height;

        public Rect(float x, float y, float width, float height)
        {
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        }

        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public Rect(Rect source) : this(source._x, source._y, source._width, source._height) { }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) =>
            new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        public float x { get => _x; set => _x = value; }
        public float y { get => _y; set => _y = value; }
        public float width { get => _width; set => _width = value; }
        public float height { get => _height; set => _height = value; }

        public Vector2 position
        {
            get => new Vector2(_x, _y);
            set { _x = value.x; _y = value.y; }
        }

        public Vector2 size
        {
            get => new Vector2(_width, _height);
            set { _width = value.x; _height = value.y; }
        }

        public Vector2 center
        {
            get => new Vector2(_x + _width / 2f, _y + _height / 2f);
            set { _x = value.x - _width / 2f; _y = value.y - _height / 2f; }
        }

        public Vector2 min
        {
            get => new Vector2(xMin, yMin);
            set { xMin = value.x; yMin = value.y; }
        }

        public Vector2 max
        {
            get => new Vector2(xMax, yMax);
            set { xMax = value.x; yMax = value.y; }
        }

        // Setting one edge keeps the opposite edge where it is.
        public float xMin
        {
            get => Math.Min(_x, _x + _width);
            set
            {
                float oldMax = xMax;
                _x = value;
                _width = oldMax - _x;
            }
        }

        public float yMin
        {
            get => Math.Min(_y, _y + _height);
            set
            {
                float oldMax = yMax;
                _y = value;
                _height = oldMax - _y;
            }
        }

        public float xMax
        {
            get => Math.Max(_x, _x + _width);
            set => _width = value - _x;
        }

        public float yMax
        {
            get => Math.Max(_y, _y + _height);
            set => _height = value - _y;
        }

        public bool Contains(Vector2 point) =>
            point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

        public bool Contains(Vector3 point) => Contains((Vector2)point);

        public bool Overlaps(Rect other) =>
            other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;

        public static bool operator ==(Rect lhs, Rect rhs) =>
            lhs._x == rhs._x && lhs._y == rhs._y && lhs._width == rhs._width && lhs._height == rhs._height;

        public static bool operator !=(Rect lhs, Rect rhs) => !(lhs == rhs);

        public override bool Equals(object other) => other is Rect r && Equals(r);
        /// <summary>
        /// This compares with ==, so a Rect holding a NaN is never Equal to itself here. Unity's
        /// Equals uses float.Equals for each field, which treats matching NaN fields as equal.
        /// </summary>
        public bool Equals(Rect other) => this == other;

        public override int GetHashCode() =>
            _x.GetHashCode() ^ (_width.GetHashCode() << 2) ^ (_y.GetHashCode() >> 2) ^ (_height.GetHashCode() >> 1);

        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture.NumberFormat;
            return "(x:" + _x.ToString("F2", c) + ", y:" + _y.ToString("F2", c) + ", width:"
                   + _width.ToString("F2", c) + ", height:" + _height.ToString("F2", c) + ")";
        }
    }

    public class RectOffset
    {
        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;

        public override string ToString() =>
            "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")";
    }

    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 _center, _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center { get => _center; set => _center = value; }
        public Vector3 extents { get => _extents; set => _extents = value; }
        public Vector3 size { get => _extents * 2f; set => _extents = value * 0.5f; }
        public Vector3 min { get => _center - _extents; set => SetMinMax(value, max); }
        public Vector3 max { get => _center + _extents; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            _extents = (max - min) * 0.5f;
            _center = min + _extents;
        }

        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds._center - bounds._extents);
            Encapsulate(bounds._center + bounds._extents);
        }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z
                   && point.z <= hi.z;
        }

        public bool Intersects(Bounds bounds)
        {
            Vector3 lo = min, hi = max, olo = bounds.min, ohi = bounds.max;
            return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y && lo.z <= ohi.z && hi.z >= olo.z;
        }

        public static bool operator ==(Bounds lhs, Bounds rhs) => lhs._center == rhs._center && lhs._extents == rhs._extents;
        public static bool operator !=(Bounds lhs, Bounds rhs) => !(lhs == rhs);

        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public bool Equals(Bounds other) => _center.Equals(other._center) && _extents.Equals(other._extents);
        public override int GetHashCode() => _center.GetHashCode() ^ (_extents.GetHashCode() << 2);

        public override string ToString() => "Center: " + _center + ", Extents: " + _extents;
    }

    public struct Ray
    {
        Vector3 _origin, _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            _origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get => _origin; set => _origin = value; }
        public Vector3 direction { get => _direction; set => _direction = value.normalized; }

        public Vector3 GetPoint(float distance) => _origin + _direction * distance;

        public override string ToString() => "Origin: " + _origin + ", Dir: " + _direction;
    }

    public struct Plane
    {
        Vector3 _normal;
        float _distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            _normal = Vector3.Normalize(inNormal);
            _distance = -Vector3.Dot(_normal, inPoint);
        }

        public Vector3 normal { get => _normal; set => _normal = value; }
        public float distance { get => _distance; set => _distance = value; }

        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(_normal, point) + _distance;

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, _normal);
            float ndot = -Vector3.Dot(ray.origin, _normal) - _distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }

        public override string ToString() => "(normal:" + _normal + ", distance:" +
                                             _distance.ToString("F2", CultureInfo.InvariantCulture) + ")";
    }
}
