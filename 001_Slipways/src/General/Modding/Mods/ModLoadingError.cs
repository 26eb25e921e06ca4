/*
 * Serializable record of one mod load failure, holding the mod id and the exception's message and
 * stack trace as plain strings so it can be stored in the mod list file.
 */
using System;
using Newtonsoft.Json;

namespace Slipways.General.Modding.Mods
{
    [Serializable]
    public class ModLoadingError
    {
        [JsonProperty]
        public string ModId {get; set;}
        [JsonProperty]
        public string ExceptionMessage {get; set;}

        [JsonProperty]
        public string ExceptionStacktrace {get; set;}

        private ModLoadingError()
        {
        }

        public ModLoadingError(string modId, Exception e)
        {
            ModId = modId;
            ExceptionMessage = e.Message;
            ExceptionStacktrace = e.StackTrace;
        }
    }
}
