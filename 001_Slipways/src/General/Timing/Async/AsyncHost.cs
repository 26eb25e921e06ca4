/*
 * Runs an IEnumerable coroutine on a newly created GameObject and destroys that object once the
 * sequence has been fully enumerated.
 */
using System.Collections;
using Meve.Utilities;
using UnityEngine;

namespace Slipways.General.Timing.Async
{
    public class AsyncHost : MonoBehaviour
    {
        public static void HostCoroutine(IEnumerable launched)
        {
            var mono = GameObjects.Empty("AsynchronousTask").AddComponent<AsyncHost>();
            mono.StartCoroutine(mono.CoRunTask(launched).GetEnumerator());
        }
        
        private IEnumerable CoRunTask(IEnumerable taskCoroutine)
        {
            foreach (var step in taskCoroutine)
                yield return step;
            
            // This line is reached only after the sequence has ended.
            Destroy(gameObject);
        }
    }
}
