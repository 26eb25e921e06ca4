// Stand-in for the DOTween tweening library (DG.Tweening): shortcut tweens of engine objects'
// properties. See README, "Stand-ins".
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

        private static T WithTarget<T>(T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }
    }
}
