/*
 * A one-shot timer. After creates a GameObject whose Update counts the time down and, once it
 * reaches zero or below, calls the callback and destroys the object.
 */
using System;
using UnityEngine;
using Meve.Utilities;

namespace Slipways.General.Timing
{
    public class Delayed : MonoBehaviour
    {
        private float _time;
        private Action _callback;

        public static void After(float time, Action callback)
        {
            var instance = GameObjects.Empty("DelayedActivation").AddComponent<Delayed>();
            instance._time = time;
            instance._callback = callback;
        }

        private void Update()
        {
            // Time.deltaTime is scaled by Time.timeScale, so a time scale of 0 halts the
            // countdown. A time of 0 or less fires on the first Update.
            _time -= Time.deltaTime;
            if (_time <= 0)
            {
                _callback();
                Destroy(gameObject);
            }
        }
    }
}
