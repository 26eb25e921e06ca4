// Stand-in for the DOTween tweening library (DG.Tweening): the entry points and the tween manager
// that the engine stand-in's frame loop drives. See README, "Stand-ins".
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal const Ease DefaultEaseType = Ease.OutQuad;

        /// <summary>Nothing to set up: the manager is static and runs when the frame loop calls
        /// <see cref="ManualUpdate"/>.</summary>
        public static void Init()
        {
        }

        /// <summary>Advances every playing tween by one frame: the frame loop calls this once per
        /// frame, after the Update messages.</summary>
        public static void ManualUpdate(float deltaTime)
        {
            TweenManager.Update(deltaTime);
        }

        public static Sequence Sequence()
        {
            return TweenManager.Add(new Sequence());
        }

        /// <summary>Kills the tweens whose id or target is <paramref name="targetOrId"/>, completing
        /// them first if <paramref name="complete"/>. Returns how many were killed.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            return TweenManager.Kill(targetOrId, complete);
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<float, float, FloatOptions>(() => getter(), endValue, duration,
                (s, e, k) => setter(s + (e - s) * k)));
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Vector2, Vector2, VectorOptions>(() => getter(), endValue, duration,
                (s, e, k) => setter(Lerp(s, e, k))));
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Vector3, Vector3, VectorOptions>(() => getter(), endValue, duration,
                (s, e, k) => setter(Lerp(s, e, k))));
        }

        public static TweenerCore<Vector4, Vector4, VectorOptions> To(DOGetter<Vector4> getter, DOSetter<Vector4> setter, Vector4 endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Vector4, Vector4, VectorOptions>(() => getter(), endValue, duration,
                (s, e, k) => setter(Lerp(s, e, k))));
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Color, Color, ColorOptions>(() => getter(), endValue, duration,
                (s, e, k) => setter(new Color(s.r + (e.r - s.r) * k, s.g + (e.g - s.g) * k, s.b + (e.b - s.b) * k, s.a + (e.a - s.a) * k))));
        }

        // Unclamped, since overshooting eases go beyond the end value.
        internal static Vector2 Lerp(Vector2 a, Vector2 b, float k) => new Vector2(a.x + (b.x - a.x) * k, a.y + (b.y - a.y) * k);

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float k) =>
            new Vector3(a.x + (b.x - a.x) * k, a.y + (b.y - a.y) * k, a.z + (b.z - a.z) * k);

        internal static Vector4 Lerp(Vector4 a, Vector4 b, float k) =>
            new Vector4(a.x + (b.x - a.x) * k, a.y + (b.y - a.y) * k, a.z + (b.z - a.z) * k, a.w + (b.w - a.w) * k);

        internal static void LogWarning(string message)
        {
            Debug.LogWarning("DOTWEEN ► " + message);
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>Holds the running tweens (those not nested in a sequence) and advances them.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> s_active = new List<Tween>();

        internal static T Add<T>(T t) where T : Tween
        {
            s_active.Add(t);
            return t;
        }

        internal static void Clear()
        {
            s_active.Clear();
        }

        internal static void RemoveFromActive(Tween t)
        {
            s_active.Remove(t);
        }

        internal static void Update(float deltaTime)
        {
            // Tweens made during this pass (e.g. in an OnComplete) start running next frame.
            foreach (var t in s_active.ToArray())
            {
                if (!t.active || t.sequenceParent != null)
                {
                    continue;
                }
                // A tween on an engine object that was destroyed goes with it.
                if (t.target is UnityEngine.Object o && o == null)
                {
                    Despawn(t);
                    continue;
                }
                var dt = deltaTime;
                if (!t.delayComplete)
                {
                    t.elapsedDelay += dt;
                    if (t.elapsedDelay < t.delay)
                    {
                        continue;
                    }
                    dt = t.elapsedDelay - t.delay;
                    t.delayComplete = true;
                }
                if (!Goto(t, t.position + dt, true))
                {
                    Despawn(t);
                    continue;
                }
                if (t.isComplete && t.autoKill)
                {
                    Despawn(t);
                }
            }
        }

        /// <summary>Moves the tween to <paramref name="to"/> (clamped to its duration), starting it
        /// up first if it never ran, and fires its OnComplete when it reaches the end. False when
        /// the tween cannot run (nothing in it, or its setter failed), and should be killed.</summary>
        internal static bool Goto(Tween t, float to, bool withCallbacks)
        {
            if (!t.startupDone)
            {
                t.startupDone = true;
                if (!t.Startup())
                {
                    return false;
                }
            }
            var wasComplete = t.isComplete;
            t.position = Math.Clamp(to, 0f, t.duration);
            t.isComplete = t.position >= t.duration;
            try
            {
                t.Apply(withCallbacks);
            }
            catch (Exception e)
            {
                // As the library's safe mode: the tween's target is gone, so the tween is dropped.
                DOTween.LogWarning("Target or field is missing/null, the tween was killed: " + e.Message);
                return false;
            }
            if (!t.active)
            {
                // Killed by a callback it ran.
                return true;
            }
            if (t.isComplete && !wasComplete)
            {
                Invoke(t.onComplete);
            }
            return true;
        }

        internal static void Complete(Tween t)
        {
            if (t.isComplete)
            {
                return;
            }
            t.delayComplete = true;
            // Callbacks placed in a sequence are skipped; OnComplete still fires.
            if (!Goto(t, t.duration, false))
            {
                Despawn(t);
            }
        }

        internal static void Kill(Tween t, bool complete)
        {
            if (t == null || !t.active)
            {
                return;
            }
            if (t.sequenceParent != null)
            {
                DOTween.LogWarning("This Tween belongs to a Sequence: kill the Sequence instead");
                return;
            }
            if (complete)
            {
                Complete(t);
            }
            Despawn(t);
        }

        internal static int Kill(object targetOrId, bool complete)
        {
            if (targetOrId == null)
            {
                return 0;
            }
            var count = 0;
            foreach (var t in s_active.ToArray())
            {
                if (t.active && t.sequenceParent == null && (Equals(t.id, targetOrId) || Equals(t.target, targetOrId)))
                {
                    Kill(t, complete);
                    count++;
                }
            }
            return count;
        }

        /// <summary>Removes a tween for good and fires its OnKill, and those of the tweens nested in it.</summary>
        internal static void Despawn(Tween t)
        {
            if (!t.active)
            {
                return;
            }
            t.active = false;
            s_active.Remove(t);
            Invoke(t.onKill);
            foreach (var nested in t.Nested)
            {
                Despawn(nested);
            }
        }

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                // As the library's safe mode: an error in a callback is logged and the tween goes on.
                DOTween.LogWarning("An error inside a tween callback was taken care of: " + e);
            }
        }
    }
}
