using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine;

namespace Slipways.Rendering.DetailLevels {
    public static class GraphicsEstimation {
        /// <summary>
        /// Name prefixes checked against SystemInfo.graphicsDeviceName. Any match chooses Low.
        /// </summary>
        private static readonly Regex[] LowLevelTriggers = {
            // Intel
            new Regex("^Intel"),

            // Nvidia (every card named "GTx 5-" or "GT(x) 6-")
            new Regex("^NVIDIA GeForce GT\\w? 5"),
            new Regex("^NVIDIA GeForce GT\\w? 6"),

            // AMD (chips named "R5 "/"R7 ")
            new Regex("^Radeon R5 "),
            new Regex("^Radeon R7 "),
        };

        /// <summary>
        /// Heuristic to auto-downgrade options. Not supposed to be 100% accurate.
        /// </summary>
        /// <returns>true if it's likely the GPU can't handle High settings.</returns>
        public static bool ShouldUseLowLevelSettings() {
            string gpuName = SystemInfo.graphicsDeviceName;
            // Name checks come before memory, so a listed GPU is marked low even with plenty of
            // VRAM.
            if (LowLevelTriggers.Any(r => r.IsMatch(gpuName))) return true;
            // graphicsMemorySize is in megabytes, so anything under about 1.5 GB counts as weak.
            if (SystemInfo.graphicsMemorySize < 1500) return true;
            return false;
        }
    }
}
