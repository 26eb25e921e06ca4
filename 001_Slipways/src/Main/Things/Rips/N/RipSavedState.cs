/*
 * Persisted per-rip flag recording whether that rip is closed.
 */
using System;
using Newtonsoft.Json;

namespace Slipways.Main.Things.Rips.N {
    [Serializable]
    public class RipSavedState {
        [JsonProperty]
        public bool wasClosed;
    }
}
