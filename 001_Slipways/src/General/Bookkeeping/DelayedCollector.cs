/*
 * Defers the destruction of Unity objects and disposables by a number of frames. Each object is
 * keyed by the frame on which it should go. Collect files objects under the current frame plus a
 * delay. PerformDestructions runs every LateUpdate and walks each frame since its last check,
 * destroying or disposing what is due.
 */
using System;
using Meve.Collections;
using Meve.Extensions;
using Meve.Worlds.Services;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Slipways.General.Bookkeeping
{
    public class DelayedCollector : MonoBehaviourService
    {
        const int DefaultDelay = 300;
        
        int _lastChecked;

        /// <summary>
        /// Maps a frame number to the objects due on it; for example, Collect at frame 1000 with
        /// the default 300 files the object under frame 1300.
        /// </summary>
        MultiMap<int, object> _scheduledDestructions = new MultiMap<int, object>();
        
        void Start()
        {
            _lastChecked = Time.frameCount;
        }

        void LateUpdate()
        {
            PerformDestructions();
        }

        public void PerformDestructions()
        {
            // Walking every frame from _lastChecked + 1 up to now, rather than only the current
            // one, still empties buckets for frames on which this did not run.
            for (var farewellFrame = _lastChecked + 1; farewellFrame <= Time.frameCount; ++farewellFrame)
            {
                if (_scheduledDestructions.GetValues(farewellFrame) is { } objects)
                {
                    foreach (var obj in objects)
                    {
                        if (obj is Object unityObject)
                        {
                            // Unity's overloaded null check skips objects that were already
                            // destroyed elsewhere.
                            if (unityObject != null)
                            {
                                Destroy(unityObject);
                            }
                        }
                        else if (obj is IDisposable disposable)
                        {
                            disposable.Dispose();
                        }
                        else if (obj is not null)
                        {
                            Debug.LogWarning($"Don't know how to dispose of this object: {obj.GetType()}");
                        }
                    }

                    _scheduledDestructions.RemoveAll(farewellFrame);
                }
            }
            
            _lastChecked = Time.frameCount;
        }

        public void Collect(object obj, int safetyDelay = DefaultDelay)
        {
            _scheduledDestructions.Add(Time.frameCount + safetyDelay, obj);
        }

        public void Collect(params object[] objs)
        {
            _scheduledDestructions.AddAll(Time.frameCount + DefaultDelay, objs);
        }

        public void Collect(int afterDelay, params object[] objs)
        {
            _scheduledDestructions.AddAll(Time.frameCount + afterDelay, objs);
        }
    }
}
