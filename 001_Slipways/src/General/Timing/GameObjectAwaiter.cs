/*
 * A transient model that polls each real-time frame and completes once the watched GameObject is
 * gone, discarding itself and raising its completion event.
 */
using System;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using UnityEngine;

namespace Slipways.General.Timing
{
    [Transient]
    public class GameObjectAwaiter : Model, IRealtimeDependent, IAwaiter
    {
        private readonly GameObject _watched;

        public GameObjectAwaiter(GameObject watched) => _watched = watched;

        public void RealtimePassed(float dt)
        {
            // Unity's overloaded == makes a destroyed object compare equal to null, so this also
            // detects Destroy, not only a null reference.
            if (_watched == null)
            {
                Discard();
                _onComplete?.Invoke();
            }
        }

        private event Action _onComplete;

        public void OnComplete(Action action) => _onComplete += action;

        /// <summary>
        /// The error handler is not stored; a warning is logged instead.
        /// </summary>
        public void OnError(Action<Exception> action) => Debug.LogWarning($"GameObjectAwaiter has no way to detect errors, ignoring error callback.");
    }
}
