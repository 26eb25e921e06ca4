/*
 * Extension helpers that build DOTween tweens for UI, transform and material-property effects,
 * plus a bridge to Pollable and two custom ease functions. Most helpers use DOTween.To with getter
 * and setter closures over either a property or a private 0→1 progress variable, and return the
 * Tweener so callers can chain, delay or wait on it. Optional setStarting or initial arguments
 * write the start value at once, before the tween runs. The alignment helpers tween fields of an
 * AlignmentTarget rather than the transform, so the view moves only when that target is applied.
 */
using System.Linq;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Meve.Async;
using Meve.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.Animations
{
    using Alignments;

    public static class Tweening
    {
        
        public static Pollable WaitFor(this Tween tween)
        {
            // A tween that has already completed gets a Pollable that is done at once, because its
            // completion callback would never fire.
            var fin = new Pollable();
            if (tween.IsComplete())
            {
                fin.MarkDone();
                return fin;
            }
            tween.OnComplete(fin.MarkDone);
            // Killing also marks the Pollable done, so waiters are released when a tween is
            // stopped early. OnComplete and OnKill set the tween's callback, so one set earlier is
            // replaced.
            tween.OnKill(fin.MarkDone);
            return fin;
        }
        
        
        // ReSharper disable once InconsistentNaming - we want to line up each DOTween function visually
        public static Tweener DOShake(this Component component, float force, float rotation, float duration)
        {
            // The base position is captured when the tween is created, and every step offsets from
            // it.
            var basePos = component.transform.localPosition;
            var t = 1.0f;
            // t runs from 1 to 0, so the offset radius force*t shrinks while the angle rotation*t
            // (in radians) sweeps round. For example, with force 10 the radius halves to 5 midway
            // and reaches 0 at the end, so the component finishes exactly at basePos.
            return DOTween.To(() => t, v =>
                    {
                        t = v;
                        var tScaled = force * t;
                        var angle = rotation * t;
                        var offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * tScaled;
                        component.transform.localPosition = basePos + offset;
                    }, 0.0f, duration);
        }
        
        public static Tweener DoScale(this Component component, float targetScale, float duration)
        {
            return component.transform.DOScale(targetScale, duration).SetEase(Ease.OutSine);
        }
        
        public static Tweener DoScaleIn(this Component component, float duration, float startingScale = 0f)
        {
            var tr = component.transform;
            // Scale is reset to startingScale first, so the tween always grows from that value (0
            // by default) to 1, whatever the current scale.
            tr.localScale = Vector3.one * startingScale;
            return tr.DOScale(1f, duration).SetEase(Ease.OutSine);
        }

        public static Tweener DoColor(this Graphic graphic, Color target, float duration, Color? setStarting = null)
        {
            if (setStarting != null)
            {
                graphic.color = setStarting.Value;
            }
            return DOTween.To(() => graphic.color, v => graphic.color = v, target, duration);
        }
        
        public static Tweener DoAlpha(this Graphic graphic, float target, float duration = 0.3f, float? setStarting = null)
        {
            if (setStarting != null)
            {
                graphic.color = graphic.color.WithAlpha(setStarting.Value);
            }
            // Only alpha is tweened. The colour is re-read each step, so RGB changes made
            // elsewhere during the tween are kept.
            return DOTween.To(() => graphic.color.a, v => graphic.color = graphic.color.WithAlpha(v), target, duration);
        }
        
        public static Tweener DoAlpha(this CanvasGroup grp, float target, float duration = 0.3f, float? setStarting = null)
        {
            if (setStarting != null)
            {
                grp.alpha = setStarting.Value;
            }
            return DOTween.To(() => grp.alpha, v => grp.alpha = v, target, duration);
        }
        
        public static Tweener DoAnchoredMove(this Component component, Vector2 target, float duration, Vector2? setStarting = null)
        {
            var rt = component.GetComponent<RectTransform>();
            if (setStarting != null)
            {
                rt.anchoredPosition = setStarting.Value;
            }
            return DOTween.To(() => rt.anchoredPosition, v => rt.anchoredPosition = v, target, duration);
        }

        public static Tweener DoAnchoredKick(this Component component, Vector2 direction, float duration)
        {
            var rt = component.GetComponent<RectTransform>();
            // Position is captured at creation, and the kick returns to it.
            var referencePos = rt.anchoredPosition;

            var t = 0f;
            return DOTween.To(() => t, v =>
            {
                t = v;
                // Triangle profile: 0 at t=0, 1 at t=0.5, 0 at t=1. At t=0.25 the scalar is 1 -
                // 0.25*2 = 0.5, so the element is half way out along direction.
                var scalar = 1f - Mathf.Abs(t - 0.5f) * 2f;
                rt.anchoredPosition = referencePos + (direction * scalar);

            }, 1, duration);
        }

        public static Tweener DoAlignScale(this IAlignedView aligned, float target, float duration)
        {
            var t = aligned.AlignmentTarget;
            var targetVec = Vector3.one * target;
            // Tweens the alignment target's Scale, not the transform. The view changes only when
            // Snap or LerpRect applies the target.
            return DOTween.To(() => t.Scale, v => t.Scale = v, targetVec, duration);
        }
        
        public static Tweener DoAlignNudge(this IAlignedView aligned, Vector3 target, float duration)
        {
            var t = aligned.AlignmentTarget;
            return DOTween.To(() => t.Nudge, v => t.Nudge = v, target, duration);
        }
        
        public static Tweener DoPropertyBlock(this Renderer renderer, MaterialPropertyBlock block, int prop, float targetValue, float duration, float? initial = null, int materialIndex = 0)
        {
            var transition = 0.0f;
            // The start value is fixed at creation, from initial if given or else from the block's
            // current value. Each step lerps from it by the 0→1 transition.
            var original = initial ?? block.GetFloat(prop);

            return DOTween.To(() => transition,
                v =>
                {
                    transition = v;
                    block.SetFloat(prop, Mathf.Lerp(original, targetValue, transition));
                    // The block is changed in place, so it has to be re-assigned to the renderer
                    // on each step for the new value to show.
                    renderer.SetPropertyBlock(block, materialIndex);
                },
                1.0f, duration
            );
        }
        
        public static Tweener DoPropertyBlock(this Renderer renderer, MaterialPropertyBlock block, int prop, Color targetValue, float duration, int materialIndex = 0)
        {
            var transition = 0.0f;
            // Unlike the float overload, this one takes no initial value and always starts from
            // the block's current colour.
            var original = block.GetColor(prop);

            return DOTween.To(() => transition,
                v =>
                {
                    transition = v;
                    block.SetColor(prop, Color.Lerp(original, targetValue, transition));
                    renderer.SetPropertyBlock(block, materialIndex);
                },
                1.0f, duration
            );
        }
        
        public static Tweener DoPropertyBlock(this Renderer renderer, MaterialPropertyBlock block, int prop, Vector4 targetValue, float duration, int materialIndex = 0)
        {
            var transition = 0.0f;
            var original = block.GetVector(prop);

            return DOTween.To(() => transition,
                v =>
                {
                    transition = v;
                    block.SetVector(prop, Vector4.Lerp(original, targetValue, transition));
                    renderer.SetPropertyBlock(block, materialIndex);
                },
                1.0f, duration
            );
        }
        
        public static Tweener DoPropertyBlock(this Renderer renderer, MaterialPropertyBlock block, 
            System.Collections.Generic.Dictionary<int, float> targetValues, float duration, 
            System.Collections.Generic.Dictionary<int, float> initialValues = null, int materialIndex = 0)
        {
            var transition = 0.0f;
            // When initialValues is given, it must contain every key in targetValues, or the
            // lookup in the setter throws. Extra keys in it are ignored.
            var originalValues = initialValues ?? targetValues.Keys.ToDictionary(k => k, block.GetFloat);

            return DOTween.To(() => transition,
                t =>
                {
                    transition = t;
                    foreach (var propertyId in targetValues.Keys)
                    {
                        // All properties share one transition value, so they move in lockstep and
                        // reach their targets together.
                        block.SetFloat(propertyId, Mathf.Lerp(originalValues[propertyId], targetValues[propertyId], transition));
                    }
                    renderer.SetPropertyBlock(block, materialIndex);
                },
                1.0f, duration
            );
        }
        
        
        public static Tweener DoPropertyBlock(this Renderer renderer, MaterialPropertyBlock block, 
            System.Collections.Generic.Dictionary<int, Vector4> targetValues, float duration, 
            System.Collections.Generic.Dictionary<int, Vector4> initialValues = null, int materialIndex = 0)
        {
            var transition = 0.0f;
            // Same rules as the float-dictionary overload: given initial values must cover every
            // target key.
            var originalValues = initialValues ?? targetValues.Keys.ToDictionary(k => k, block.GetVector);

            return DOTween.To(() => transition,
                t =>
                {
                    transition = t;
                    foreach (var propertyId in targetValues.Keys)
                    {
                        block.SetVector(propertyId, Vector4.Lerp(originalValues[propertyId], targetValues[propertyId], transition));
                    }
                    renderer.SetPropertyBlock(block, materialIndex);
                },
                1.0f, duration
            );
        }

        public static Tween Noop(float duration)
        {
            // Tweens a constant and does nothing on each step, so it acts only as a timed
            // placeholder, for example inside sequences.
            return DOTween.To(() => 0.0f, v => { }, 0.0f, duration);
        }
        
        public static Sequence DelayBy(this Tweener tweener, float delay)
        {
            // The delay lives in the new Sequence, not in the tweener, so the returned Sequence is
            // the object that plays with the delay.
            return DOTween.Sequence().AppendInterval(delay).Append(tweener);
        }
        
        
        public static EaseFunction OutOvershoot(float amount = 0.2f)
        {
            return (time, duration, overshootOrAmplitude, period) =>
            {
                var t = time / duration;
                var oppositeT = t - 1;
                
                // Quartic ease-out 1-(t-1)^4 plus a sine bump that is zero at both ends. The curve
                // starts at 0 and ends at 1 but rises above 1 in between. With amount 0.2 at t=0.5
                // it gives 0.9375 + 0.2 = 1.1375.
                return -(oppositeT*oppositeT*oppositeT*oppositeT-1) + Mathf.Sin(t * Mathf.PI) * amount;
            };
        }
        
        public static EaseFunction ExponentialEase(float exponent)
        {
            // Returns t^exponent and ignores overshoot and period. With exponent 2, half the time
            // gives 0.25, so exponents above 1 start slowly and those below 1 start fast.
            return (time, duration, overshootOrAmplitude, period) => Mathf.Pow(time / duration, exponent);
        }
    }
}
