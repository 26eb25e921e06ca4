// Stand-in for the DOTween tweening library (DG.Tweening): shortcut tweens of engine objects'
// properties. See README, "Stand-ins".
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Tweens of an engine object's own property; the object is the tween's target, so
    /// DOTween.Kill(target) stops them and they die with the object.</summary>
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return WithTarget(DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration), target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Tweens the local scale's x; y and z keep whatever they are meanwhile.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
        {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.localScale, new Vector3(endValue, 0f, 0f), duration,
                (s, e, k) =>
                {
                    var scale = target.localScale;
                    scale.x = s.x + (e.x - s.x) * k;
                    target.localScale = scale;
                });
            return WithTarget(TweenManager.Add(t), target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.localPosition, endValue, duration,
                (s, e, k) =>
                {
                    var v = DOTween.Lerp(s, e, k);
                    target.localPosition = snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
                });
            return WithTarget(TweenManager.Add(t), target);
        }

        /// <summary>Tweens the local rotation to the euler angles <paramref name="endValue"/>, each
        /// axis the shortest way.</summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(() => target.localRotation.eulerAngles, endValue, duration,
                (s, e, k) => target.localRotation = Quaternion.Euler(DOTween.Lerp(s, ShortestEnd(s, e), k)));
            return WithTarget(TweenManager.Add(t), target);
        }

        /// <summary>Rotates by <paramref name="byValue"/> (euler angles) on top of whatever else turns
        /// the object meanwhile: each step applies only the change since the last one.</summary>
        public static Tweener DOBlendableRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var applied = Quaternion.identity;
            var t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(() => Vector3.zero, byValue, duration,
                (s, e, k) =>
                {
                    var now = Quaternion.Euler(DOTween.Lerp(s, e, k));
                    var diff = now * Quaternion.Inverse(applied);
                    applied = now;
                    target.rotation = diff * target.rotation;
                });
            return WithTarget(TweenManager.Add(t), target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Light target, Color endValue, float duration)
        {
            return WithTarget(DOTween.To(() => target.color, x => target.color = x, endValue, duration), target);
        }

        /// <summary>Tweens the material's vector property named <paramref name="property"/>.</summary>
        public static TweenerCore<Vector4, Vector4, VectorOptions> DOVector(this Material target, Vector4 endValue, string property, float duration)
        {
            return WithTarget(DOTween.To(() => target.GetVector(property), x => target.SetVector(property, x), endValue, duration), target);
        }

        // As the library's Fast rotate mode: the end angles within 360, and each axis turns by at
        // most 180 degrees.
        private static Vector3 ShortestEnd(Vector3 start, Vector3 end)
        {
            return new Vector3(ShortestEnd(start.x, end.x), ShortestEnd(start.y, end.y), ShortestEnd(start.z, end.z));
        }

        private static float ShortestEnd(float start, float end)
        {
            if (end > 360f)
            {
                end %= 360f;
            }
            var change = end - start;
            var abs = Math.Abs(change);
            if (abs > 180f)
            {
                change = change > 0 ? -(360f - abs) : 360f - abs;
            }
            return start + change;
        }

        private static T WithTarget<T>(T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }
    }
}
