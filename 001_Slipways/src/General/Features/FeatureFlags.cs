using System.IO;
using Slipways.General.Platforms;

namespace Slipways.General.Features
{
    public static class FeatureFlags
    {
        /// <summary>
        /// Flags are constant getters, so changing a value means changing this file; only the
        /// settable properties below can change at runtime. The ranked server's address may be set
        /// by the environment variable RANKED_API_HOST (e.g. http://127.0.0.1:5080).
        /// </summary>
        public static string APIHost => System.Environment.GetEnvironmentVariable("RANKED_API_HOST") ?? "https://api.starlanes.example";
        public static string APISecretKnock => null;

        /// <summary>
        /// Backslashes are turned into forward slashes so the mod path has the same form on every
        /// platform.
        /// </summary>
        public static string ModPath => Path.Combine(PlatformDependent.PersistentDataPath, "mods").Replace("\\", "/");
        public static bool Beta => false;
        public static bool PublicBuild => true;
        public static bool StableBranch => false;
        public static bool Testing => false;
        public static int RankedMinWeek => 1;
        public static string VideoFormat => ".webm";

        public static bool InEditor => false;
        public static string ForcedIntegration => null;

        public static readonly string[] ExperimentalVariants = new string[0];

        public static bool MakeBackupSaves => true;
        public static bool WriteBugReports => true;
        public static bool AllowEmergencyUndo => false;

        public static bool SelectableTechAdvancement => false;

        /// <summary>
        /// These start false and may be set at runtime, such as by platform setup.
        /// </summary>
        public static bool SteamIntegration { get; set; } = false;
        public static bool EpicIntegration { get; set; } = false;
        public static bool GOGIntegration { get; set; } = false;
        public static bool ControllerSupport { get; set; } = false;

        public static bool BannersDisabled { get; set; } = false;
        public static bool ForcedSeed { get; set; } = false;
    }

}
