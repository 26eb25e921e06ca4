/*
 * Tracks a saved count per limited-unlock ID. Grant adds to a count and Revoke lowers it without
 * going below zero, while IsPresent and Remaining read it and treat an unknown ID as zero.
 */
using System.Collections.Generic;
using Meve.Extensions;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;

namespace Slipways.Main.Unlocks
{
    public class LimitedUnlocks : Model
    {
        [Saved]
        private Dictionary<string, int> _unlocks =
            new Dictionary<string, int>();
        
        public bool IsPresent(string unlockID)
        {
            return _unlocks.ContainsKey(unlockID) && _unlocks[unlockID] > 0;
        }
        
        public int Remaining(string unlockID)
        {
            if (!_unlocks.TryGetValue(unlockID, out var val))
                return 0;
            return val;
        }

        internal void Grant(string unlockID, int count)
        {
            _unlocks[unlockID] = _unlocks.GetOr(unlockID, 0) + count;
        }
        
        /// <summary>
        /// Returns how much was actually taken: with 3 held, revoking 5 stores 0 and returns 3.
        /// </summary>
        internal int Revoke(string unlockID, int count)
        {
            var old = _unlocks.GetOr(unlockID, 0);
            var newCount = System.Math.Max(_unlocks.GetOr(unlockID, 0) - count, 0);
            _unlocks[unlockID] = newCount; 
            
            return old - newCount;
        }
    }
}
