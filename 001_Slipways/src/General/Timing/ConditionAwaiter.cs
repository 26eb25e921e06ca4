/*
 * A transient model that is polled every real-time frame. It keeps waiting while the condition
 * returns true and completes the first time it returns false. Completion, or an exception thrown
 * by the condition, discards the model and raises the matching event.
 */
using System;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;

namespace Slipways.General.Timing
{
    [Transient]
    public class ConditionAwaiter : Model, IRealtimeDependent, IAwaiter
    {
        private readonly Func<bool> _condition;

        public ConditionAwaiter(Func<bool> condition) => _condition = condition;

        public void RealtimePassed(float dt)
        {
            try
            {
                // The sense is inverted: a false result means the wait is over.
                if (!_condition())
                {
                    // The model is discarded before the handlers run.
                    Discard();
                    _onComplete?.Invoke();
                }
            }
            catch (Exception e)
            {
                Discard();
                _onError?.Invoke(e);
            }
        }

        private event Action _onComplete;
        private event Action<Exception> _onError;

        public void OnComplete(Action action) => _onComplete += action;
        public void OnError(Action<Exception> action) => _onError += action;
    }
}
