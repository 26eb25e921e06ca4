/*
 * Runs a coroutine made by a factory on a new GameObject, stepping it by hand so exceptions raised
 * while stepping go to onFail instead of into Unity. onComplete runs only if no step failed. In
 * both cases the enumerator is disposed and the host object destroyed. The host is returned so
 * callers can destroy it early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Meve.Utilities;
using UnityEngine;

namespace Slipways.General.Timing
{
    public class CoroutineHost : MonoBehaviour
    {
        public static GameObject Run(Func<IEnumerable> coroutine, Action onComplete = null, Action<Exception> onFail = null)
        {
            var host = GameObjects.Empty("CoroutineHost");
            host.AddComponent<CoroutineHost>().StartCoroutine(Huh());
            return host;

            IEnumerator Huh()
            {
                var failed = false;
                // The factory is called outside the try, so only exceptions raised while stepping
                // are passed to onFail.
                var enumerable = coroutine();
                var coroEnumerator = enumerable.GetEnumerator();
                
                var proceed = true;
                while (proceed)
                {
                    object current = null;

                    // C# forbids yield inside a try that has a catch, so the step is captured here
                    // and yielded afterwards.
                    try
                    {
                        proceed = coroEnumerator.MoveNext();
                        if (proceed)
                            current = coroEnumerator.Current;
                    }
                    catch (Exception e)
                    {
                        onFail?.Invoke(e);
                        failed = true;
                        proceed = false;
                    }

                    if (proceed)
                        yield return current;
                }

                (coroEnumerator as IDisposable)?.Dispose();
                
                if (!failed)
                    onComplete?.Invoke();
                Destroy(host);
            }
        }
    }
}
