/*
 * Each frame, once initialized, passes Time.deltaTime to every IRealtimeDependent found in the
 * world.
 */
using System.Collections.Generic;
using Meve.Worlds.Services;
using UnityEngine;

namespace Slipways.General.Timing
{
    public class RealtimeService : MonoBehaviourService
    {
        private readonly List<IRealtimeDependent> _currentDependents = new List<IRealtimeDependent>();
        
        void Update()
        {
            if (!IsInitialized) return;
            
            var time = Time.deltaTime;
            
            // Dependents are copied into a reused list, so ones that discard themselves or create
            // others during the loop do not change the sequence being iterated.
            _currentDependents.Clear();
            _currentDependents.AddRange(Services.Get<Meve.Worlds.World>().All<IRealtimeDependent>());
            foreach (var dependent in _currentDependents) 
                dependent.RealtimePassed(time);
        }
    }
}
