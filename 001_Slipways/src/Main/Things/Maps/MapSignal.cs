/*
 * Holds the data of one map signal: position, size, contents, quirk, seed and optional script
 * text, all serialized as JSON. The generation zone and the script object are runtime-only and not
 * serialized. The zone is set only through the two-argument constructor, and the script object
 * only through SpawnScript.
 */
using System;
using Newtonsoft.Json;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Maps.Generation;
using Slipways.Main.Things.Potentials;
using UnityEngine;

namespace Slipways.Main.Things.Maps
{
    [Serializable]
    public class MapSignal
    {
        private SignalScript _script;
        
        [JsonProperty] public Vector2 Position { get; set; }
        [JsonProperty] public PotentialSize Size { get; set; }
        [JsonProperty] public string Contents { get; set; }
        [JsonProperty] public string Quirk { get; set; }
        [JsonProperty] public int Seed { get; set; }
        [JsonProperty] public string Script { get; set; }
        
        /// <summary>
        /// Set only by the constructor that takes a zone, so it is null after deserialization or
        /// when built from position alone.
        /// </summary>
        [JsonIgnore] public GenerationZone Zone { get; private set; }
        [JsonIgnore] public SignalScript ScriptObject => _script;
        
        // deserializing only
        private MapSignal() {}
        
        public MapSignal(Vector2 position)
        {
            Position = position;
        }

        public MapSignal(Vector2 position, GenerationZone zone)
        {
            Position = position;
            Zone = zone;
        }
        
        /// <summary>
        /// Runs the Script text as a command and binds a new SignalScript to what it produced. When
        /// Script is null it returns null and leaves any earlier script object in place.
        /// </summary>
        public SignalScript SpawnScript(ScriptingService scripting)
        {
            if (Script == null) return null;
            
            object producer = scripting.RunCommand(Script);
            _script = scripting.SetupMethodAccess<SignalScript>(new SignalScript(), producer);
            return _script;
        }
    }
}
