// Stand-in for the game engine's Transform and RectTransform (UnityEngine): a working hierarchy with
// local and world position, rotation and scale, sibling order and rectangle anchoring.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1,
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal Transform() { }

        internal virtual void CopyFrom(Transform other)
        {
            _localRotation = other._localRotation;
            _localScale = other._localScale;
            if (other.m_gameObject == m_gameObject)
            {
                // Replacing a GameObject's Transform: the hierarchy moves over to the replacement.
                _parent = other._parent;
                if (_parent != null) _parent.m_children[_parent.m_children.IndexOf(other)] = this;
                m_children.AddRange(other.m_children);
                foreach (var child in m_children) child._parent = this;
            }
            localPosition = other.localPosition;
        }

        // --- Hierarchy ---

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t._parent != null) t = t._parent;
                return t;
            }
        }

        public int childCount => m_children.Count;

        /// <summary>
        /// An out-of-range index throws ArgumentOutOfRangeException from the list; Unity throws a
        /// UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => m_children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent) return;
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            AttachTo(parent);
            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
                Vector3 parentScale = parent != null ? parent.lossyScale : Vector3.one;
                _localScale = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
            }
            EngineHost.ActiveStateMayHaveChanged(gameObject, wasActive);
        }

        internal void AttachTo(Transform parent)
        {
            for (var p = parent; p != null; p = p._parent)
            {
                if (p == this) throw new InvalidOperationException("A transform cannot become a child of itself.");
            }
            // A child taken out of its parent stays in the scene it was in.
            var scene = root.gameObject.m_scene;
            _parent?.m_children.Remove(this);
            _parent = parent;
            parent?.m_children.Add(this);
            if (parent == null) gameObject.m_scene = scene;
        }

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var child in current.m_children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t._parent)
            {
                if (t == parent) return true;
            }
            return false;
        }

        /// <summary>
        /// A root always reports index 0, and SetSiblingIndex leaves roots alone; in Unity, root
        /// objects have an order among the scene's roots that these calls read and change.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.m_children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.m_children.Remove(this);
            _parent.m_children.Insert(Math.Clamp(index, 0, _parent.m_children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void DetachChildren()
        {
            foreach (var child in m_children.ToArray()) child.SetParent(null);
        }

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        // --- Local values ---

        public virtual Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set => _localRotation = value;
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => _localRotation.eulerAngles;
            set => _localRotation = Quaternion.Euler(value);
        }

        // --- World values ---

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// Scales multiply per axis and ignore rotation. Under a rotated, non-uniformly scaled
        /// parent, this lossyScale, and the local scale that SetParent derives from it, therefore
        /// differ from Unity's, which takes the rotation into account.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.Translate(localPosition) * Matrix4x4.Rotate(_localRotation) * Matrix4x4.Scale(_localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        // --- Conversions between local and world space ---

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return _parent == null ? inParent : _parent.TransformPoint(inParent);
        }

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = _parent == null ? point : _parent.InverseTransformPoint(point);
            Vector3 unrotated = Quaternion.Inverse(_localRotation) * (inParent - localPosition);
            return new Vector3(Divide(unrotated.x, _localScale.x), Divide(unrotated.y, _localScale.y), Divide(unrotated.z, _localScale.z));
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);

        public Vector3 InverseTransformVector(Vector3 vector) => InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero);

        // --- Moving ---

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;

        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => ApplyRotation(Quaternion.Euler(eulers), relativeTo);

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) =>
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) =>
            ApplyRotation(Quaternion.AngleAxis(angle, axis), relativeTo);

        private void ApplyRotation(Quaternion by, Space relativeTo)
        {
            if (relativeTo == Space.Self) _localRotation = _localRotation * by;
            else rotation = by * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero) rotation = Quaternion.LookRotation(direction, worldUp);
        }

        private static float Divide(float a, float b) => b == 0f ? 0f : a / b;
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3,
        }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        // A rectangle keeps its place relative to its anchors: the local position follows from these.
        private Vector2 _anchoredPosition;
        private float _z;

        internal override void CopyFrom(Transform other)
        {
            if (other is RectTransform r)
            {
                _anchorMin = r._anchorMin;
                _anchorMax = r._anchorMax;
                _sizeDelta = r._sizeDelta;
                _pivot = r._pivot;
            }
            base.CopyFrom(other);
            if (other is RectTransform same)
            {
                _anchoredPosition = same._anchoredPosition;
                _z = same._z;
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = _anchoredPosition + AnchorReference;
                return new Vector3(p.x, p.y, _z);
            }
            set
            {
                _anchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
                _z = value.z;
            }
        }

        public Vector2 anchorMin
        {
            get => _anchorMin;
            set => _anchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => _anchorMax;
            set => _anchorMax = value;
        }

        public Vector2 sizeDelta
        {
            get => _sizeDelta;
            set => _sizeDelta = value;
        }

        public Vector2 pivot
        {
            get => _pivot;
            set => _pivot = value;
        }

        // The parent's rectangle: a RectTransform parent's rect, else the screen (as a root canvas has).
        private Rect ParentRect
        {
            get
            {
                if (parent is RectTransform p) return p.rect;
                return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
            }
        }

        // Where anchoredPosition is measured from, in the parent's local space.
        private Vector2 AnchorReference
        {
            get
            {
                Rect p = ParentRect;
                Vector2 anchor = new Vector2(
                    _anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x,
                    _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y);
                return new Vector2(p.xMin + p.width * anchor.x, p.yMin + p.height * anchor.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get => _anchoredPosition;
            set => _anchoredPosition = value;
        }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(_anchoredPosition.x, _anchoredPosition.y, _z);
            set
            {
                _anchoredPosition = new Vector2(value.x, value.y);
                _z = value.z;
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                Vector2 position = anchoredPosition;
                _sizeDelta -= offset;
                anchoredPosition = position + Vector2.Scale(offset, Vector2.one - _pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                Vector2 position = anchoredPosition;
                _sizeDelta += offset;
                anchoredPosition = position + Vector2.Scale(offset, _pivot);
            }
        }

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float width = p.width * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x;
                float height = p.height * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y;
                return new Rect(-_pivot.x * width, -_pivot.y * height, width, height);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect p = ParentRect;
            Vector2 delta = _sizeDelta;
            if (axis == Axis.Horizontal) delta.x = size - p.width * (_anchorMax.x - _anchorMin.x);
            else delta.y = size - p.height * (_anchorMax.y - _anchorMin.y);
            _sizeDelta = delta;
        }

        /// <summary>
        /// A null array, or one shorter than four, throws here; Unity logs an error and returns.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        // Layout is not computed by the stand-in: there is nothing to bring up to date.
        public void ForceUpdateRectTransforms() { }
    }
}
