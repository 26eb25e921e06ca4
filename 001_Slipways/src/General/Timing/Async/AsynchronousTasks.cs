/*
 * Queues work as Task factories and runs them one at a time from a Unity coroutine, waiting for
 * each task to finish before starting the next. The configuration methods append to a deque and
 * return this, so calls can be chained before Execute. Execute hands CoDoTasks to AsyncHost, and
 * the model discards itself once the queue is empty. Within a frame it keeps starting tasks until
 * 10 ms have passed, then waits a frame.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading.Tasks;
using Meve.Collections;
using Meve.Worlds.Models;
using UnityEngine;

namespace Slipways.General.Timing.Async
{
    public class AsynchronousTasks : Model
    {
        private volatile Task _running;
        /// <summary>
        /// Factories are stored instead of Tasks, so each task starts only when its turn comes.
        /// </summary>
        private Deque<Func<Task>> _tasksToPerform = new Deque<Func<Task>>();
        
        /** Call after configuring. Tasks will run invisibly in the background, and this instance will discard itself when done. **/
        public void Execute()
        {
            AsyncHost.HostCoroutine(CoDoTasks());
        }

        #region Main Thread Activity
        
            private IEnumerable CoDoTasks()
            {
                var timer = new Stopwatch();
                while (_tasksToPerform.Count > 0)
                {
                    timer.Restart();
                    // The 10 ms budget is checked only between tasks. Frames spent waiting on one
                    // task count toward it, and it restarts on each outer pass.
                    while (_tasksToPerform.Count > 0 && timer.ElapsedMilliseconds < 10)
                    {
                        _running = _tasksToPerform.RemoveFromFront()();
                        // Polls once per frame until the task settles.
                        while (!_running.IsCompleted && !_running.IsFaulted && !_running.IsCanceled)
                            yield return null;

                        // A faulted task throws out of the coroutine, so the remaining tasks and
                        // Discard are not reached. A canceled task is skipped and the queue
                        // continues.
                        if (_running.IsFaulted)
                            throw _running.Exception ?? new Exception("Asynchronous task failed, but we couldn't get the causing exception.");
                        _running = null;
                    }
                    
                    yield return null;
                }
                
                Discard();
            }
        
        #endregion
        
        #region Configuration
        
            public AsynchronousTasks AsyncTask(Func<Task> task)
            {
                _tasksToPerform.AddToBack(task);
                return this;
            }

            public AsynchronousTasks InSeparateThread(Action action)
            {
                _tasksToPerform.AddToBack(SeparateThreadWrapper(action));
                return this;
            }
            
            public AsynchronousTasks InMainThread(Action action)
            {
                _tasksToPerform.AddToBack(MainThreadWrapper(action));
                return this;
            }
            
            private static Func<Task> SeparateThreadWrapper(Action action)
            {
                // The action runs on the thread pool.
                return () => Task.Run(action);
            }

            private static Func<Task> MainThreadWrapper(Action action)
            {
                return () =>
                {
                    // The action runs synchronously on the coroutine's thread when the factory is
                    // called, and an already-completed task is returned. An exception from the
                    // action escapes directly from the factory call.
                    var completionSource = new TaskCompletionSource<object>();
                    action();
                    completionSource.SetResult(true);
                    return completionSource.Task;
                };
            }
        
        #endregion
    }
}
