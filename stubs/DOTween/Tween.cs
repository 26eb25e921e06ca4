// Stand-in for the DOTween tweening library (DG.Tweening): tweens, tweeners, sequences and the
// delegates they take. See README, "Stand-ins".
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>A custom ease: returns the eased 0..1 value of <paramref name="time"/> out of
    /// <paramref name="duration"/>.</summary>
    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    public enum RotateMode
    {
        /// <summary>Each axis takes the shortest way (never beyond 360 degrees).</summary>
        Fast = 0,
    }

    /// <summary>A running animation: a tweener or a sequence. Created playing; it advances with
    /// the frame loop (DOTween.ManualUpdate) and is killed when complete.</summary>
    public abstract class Tween
    {
        internal object id;
        internal object target;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool autoKill = true;
        internal float delay;
        internal float elapsedDelay;
        internal bool delayComplete = true;
        internal float duration;
        internal float position;
        internal bool isComplete;
        internal bool startupDone;
        internal Ease easeType;
        internal EaseFunction customEase;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;
        internal Sequence sequenceParent;

        /// <summary>Prepares the tween when it first runs (tweeners read their start value).
        /// False when there is nothing to run.</summary>
        internal abstract bool Startup();

        /// <summary>Shows the tween at <see cref="position"/>; sequences also fire the callbacks
        /// they pass if <paramref name="withCallbacks"/>.</summary>
        internal abstract void Apply(bool withCallbacks);

        /// <summary>Nested tweens this one kills with itself.</summary>
        internal virtual IEnumerable<Tween> Nested => Array.Empty<Tween>();
    }

    /// <summary>A tween of one value.</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
            easeType = DOTween.DefaultEaseType;
        }
    }

    /// <summary>A tween made of other tweens, intervals and callbacks laid out on one timeline.</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float position;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        private readonly List<Item> _items = new List<Item>();

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void Insert(float atPosition, Tween t)
        {
            // A nested tween's delay becomes its offset on the timeline; the sequence drives it.
            atPosition += t.delay;
            t.delay = 0;
            t.delayComplete = true;
            t.autoKill = false;
            t.sequenceParent = this;
            TweenManager.RemoveFromActive(t);
            _items.Add(new Item { position = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.duration);
        }

        internal void InsertCallback(float atPosition, TweenCallback callback)
        {
            _items.Add(new Item { position = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
        }

        internal override bool Startup() => _items.Count > 0 || duration > 0 || onComplete != null || onKill != null;

        internal override void Apply(bool withCallbacks)
        {
            var pos = isComplete ? duration : EaseManager.Evaluate(this, position, duration) * duration;
            // In timeline order, so a tween that starts after a callback reads what the callback set.
            foreach (var item in _items)
            {
                if (pos < item.position)
                {
                    continue;
                }
                if (item.callback != null)
                {
                    if (!item.fired)
                    {
                        item.fired = true;
                        if (withCallbacks)
                        {
                            TweenManager.Invoke(item.callback);
                            if (!active)
                            {
                                // The callback killed the sequence.
                                return;
                            }
                        }
                    }
                }
                else if (item.tween.active && !item.tween.isComplete)
                {
                    if (!TweenManager.Goto(item.tween, pos - item.position, withCallbacks))
                    {
                        TweenManager.Despawn(item.tween);
                    }
                    if (!active)
                    {
                        // The nested tween's OnComplete killed the sequence.
                        return;
                    }
                }
            }
        }

        internal override IEnumerable<Tween> Nested
        {
            get
            {
                foreach (var item in _items)
                {
                    if (item.tween != null)
                    {
                        yield return item.tween;
                    }
                }
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tweener of a value of type <typeparamref name="T1"/>, tweened as
    /// <typeparamref name="T2"/> (e.g. a rotation as euler angles).</summary>
    public sealed class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly Func<T2> _readStart;
        private readonly Action<T2, T2, float> _apply;
        private readonly T2 _endValue;
        private T2 _startValue;

        /// <param name="readStart">reads the start value when the tween first runs</param>
        /// <param name="apply">sets the value for (start, end, eased 0..1 progress)</param>
        internal TweenerCore(Func<T2> readStart, T2 endValue, float duration, Action<T2, T2, float> apply)
        {
            _readStart = readStart;
            _endValue = endValue;
            _apply = apply;
            this.duration = Math.Max(0f, duration);
        }

        internal override bool Startup()
        {
            _startValue = _readStart();
            return true;
        }

        internal override void Apply(bool withCallbacks)
        {
            _apply(_startValue, _endValue, EaseManager.Evaluate(this, position, duration));
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    // Type arguments of TweenerCore, as the library names them.
    public struct FloatOptions { }
    public struct NoOptions { }
    public struct ColorOptions { }
    public struct VectorOptions { }
    public struct QuaternionOptions { }
}
