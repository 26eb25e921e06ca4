// Stand-in for the DOTween tweening library (DG.Tweening): settings, callbacks, sequence building
// and control of tweens. See README, "Stand-ins".
using DG.Tweening.Core;

namespace DG.Tweening
{
    /// <summary>Settings made while a tween is created. Each returns the tween, and ignores a null
    /// or killed one, as the library does.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            if (t != null && t.active)
            {
                t.id = objectId;
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeType = ease;
                t.customEase = null;
            }
            return t;
        }

        public static T SetEase<T>(this T t, EaseFunction customEase) where T : Tween
        {
            if (t != null && t.active)
            {
                t.customEase = customEase;
            }
            return t;
        }

        /// <summary>Waits <paramref name="delay"/> seconds before the tween starts (a tween put in a
        /// sequence starts that much later in it).</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && !t.startupDone && t.sequenceParent == null)
            {
                t.delay = delay;
                t.elapsedDelay = 0f;
                t.delayComplete = delay <= 0f;
            }
            return t;
        }

        /// <summary>Sets the callback run when the tween reaches its end (replacing an earlier one).</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onComplete = action;
            }
            return t;
        }

        /// <summary>Sets the callback run when the tween is killed (replacing an earlier one).</summary>
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onKill = action;
            }
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            return Insert(s, s?.duration ?? 0f, t);
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (CanBuild(s))
            {
                s.duration += interval;
            }
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (CanBuild(s) && callback != null)
            {
                s.InsertCallback(s.duration, callback);
            }
            return s;
        }

        private static Sequence Insert(Sequence s, float atPosition, Tween t)
        {
            if (!CanBuild(s))
            {
                return s;
            }
            if (t == null || !t.active || t.sequenceParent != null || t == s)
            {
                DOTween.LogWarning("You can't add a null, killed or already nested tween to a Sequence");
                return s;
            }
            s.Insert(atPosition, t);
            return s;
        }

        // The library locks a sequence once it started running.
        private static bool CanBuild(Sequence s) => s != null && s.active && !s.startupDone;
    }

    /// <summary>Control of a tween after its creation.</summary>
    public static class TweenExtensions
    {
        /// <summary>Kills the tween (firing OnKill), first sending it to its end (firing OnComplete)
        /// if <paramref name="complete"/>.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            TweenManager.Kill(t, complete);
        }

        /// <summary>True while the tween is alive and has reached its end; false once killed.</summary>
        public static bool IsComplete(this Tween t)
        {
            return t != null && t.active && t.isComplete;
        }
    }
}
