// Stand-in for the DOTween tweening library (DG.Tweening): ease types and the standard Penner
// ease equations. See README, "Stand-ins".
using System;

namespace DG.Tweening
{
    // The numbers are the library's, so a stored value means the same ease.
    public enum Ease
    {
        /// <summary>
        /// The library's Ease has more members, such as InQuad, InQuart and the Quint, Expo,
        /// Elastic, Back and Bounce eases. This stub leaves them out, and Evaluate throws
        /// ArgumentOutOfRangeException for any value it does not list.
        /// </summary>
        Unset = 0,
        Linear = 1,
        InSine = 2,
        OutSine = 3,
        InOutSine = 4,
        OutQuad = 6,
        InOutQuad = 7,
        InCubic = 8,
        OutCubic = 9,
        InOutCubic = 10,
        InOutQuart = 13,
        OutCirc = 21,
        InOutCirc = 22,
    }
}

namespace DG.Tweening.Core
{
    internal static class EaseManager
    {
        private const float PiOver2 = (float)(Math.PI * 0.5);
        private const float DefaultOvershoot = 1.70158f;

        /// <summary>The eased progress (0 at the start, 1 at the end, beyond for overshooting
        /// eases) of a tween at <paramref name="time"/> out of <paramref name="duration"/>.</summary>
        internal static float Evaluate(Tween t, float time, float duration)
        {
            if (t.customEase != null)
            {
                // Here a custom ease always gets DefaultOvershoot and a period of 0, whereas the
                // library passes the tween's own overshoot-or-amplitude and period.
                return t.customEase(time, duration, DefaultOvershoot, 0f);
            }
            if (duration <= 0f)
            {
                return 1f;
            }
            return Evaluate(t.easeType, time, duration);
        }

        internal static float Evaluate(Ease ease, float time, float duration)
        {
            switch (ease)
            {
                case Ease.Unset:
                    return Evaluate(DOTween.DefaultEaseType, time, duration);
                case Ease.Linear:
                    return time / duration;
                case Ease.InSine:
                    return -(float)Math.Cos(time / duration * PiOver2) + 1f;
                case Ease.OutSine:
                    return (float)Math.Sin(time / duration * PiOver2);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * time / duration) - 1f);
                case Ease.OutQuad:
                    time /= duration;
                    return -time * (time - 2f);
                case Ease.InOutQuad:
                    time /= duration * 0.5f;
                    if (time < 1f)
                    {
                        return 0.5f * time * time;
                    }
                    time -= 1f;
                    return -0.5f * (time * (time - 2f) - 1f);
                case Ease.InCubic:
                    time /= duration;
                    return time * time * time;
                case Ease.OutCubic:
                    time = time / duration - 1f;
                    return time * time * time + 1f;
                case Ease.InOutCubic:
                    time /= duration * 0.5f;
                    if (time < 1f)
                    {
                        return 0.5f * time * time * time;
                    }
                    time -= 2f;
                    return 0.5f * (time * time * time + 2f);
                case Ease.InOutQuart:
                    time /= duration * 0.5f;
                    if (time < 1f)
                    {
                        return 0.5f * time * time * time * time;
                    }
                    time -= 2f;
                    return -0.5f * (time * time * time * time - 2f);
                case Ease.OutCirc:
                    time = time / duration - 1f;
                    return (float)Math.Sqrt(1f - time * time);
                case Ease.InOutCirc:
                    time /= duration * 0.5f;
                    if (time < 1f)
                    {
                        return -0.5f * ((float)Math.Sqrt(1f - time * time) - 1f);
                    }
                    time -= 2f;
                    return 0.5f * ((float)Math.Sqrt(1f - time * time) + 1f);
                default:
                    throw new ArgumentOutOfRangeException(nameof(ease), ease, "ease not known");
            }
        }
    }
}
