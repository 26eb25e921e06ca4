/*
 * Runs once at startup. It prepares platform paths, logs where data and logs live, configures the
 * type cache, and merges savefiles from older directories into the persistent data path. It then
 * sets the store-integration and controller feature flags, hands the command line to the batch
 * processor and initializes DOTween. Finally it loads PreparationScene through the loading screen.
 */
using DG.Tweening;
using Meve.Extensions;
using Slipways.General.Bugs;
using Slipways.General.Features;
using Slipways.General.Persistence;
using Slipways.General.Platforms;
using Slipways.General.Scenes;
using Slipways.Main.Batches;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Slipways.Loading
{
    /// <summary>
    /// First scene to be loaded.
    /// Sets technical things up, then goes to PreparationScene.
    /// </summary>
    public class InitializerScene : MonoBehaviour
    {
        private void Start()
        {
            // Runs first, because the logging and the savefile merge that follow use these paths.
            PlatformDependent.PreparePaths();
            Debug.Log($"Persistent data path: {PlatformDependent.PersistentDataPath}");
            Debug.Log($"Log location: {PlatformDependent.PlayerLogLocation}");
            Debug.Log($"Command line arguments: {Environment.GetCommandLineArgs().JoinToString(" ")}");

            SceneCommon.ConfigureTypeCache();
            FixSavefileLocations.MergeSavefiles(PlatformDependent.OldSavefileDirectories, PlatformDependent.PersistentDataPath);

            DetermineFeatureFlags();
            BatchProcessor.instance.Parse(Environment.GetCommandLineArgs());
            DOTween.Init();

            LoadingScene.Load("PreparationScene");
        }

        private void DetermineFeatureFlags()
        {
            // The integrations data file, when present, overrides the forced value; a null result
            // becomes empty, which turns every store integration off.
            string integrationString = FeatureFlags.ForcedIntegration;
            string integrationFile = PlatformDependent.DataFilePath("integrations");
            if (File.Exists(integrationFile))
            {
                integrationString = File.ReadAllText(integrationFile);
            }

            integrationString ??= "";
            // Plain substring checks, so a text containing both "steam" and "epic" enables both.
            FeatureFlags.SteamIntegration = integrationString.Contains("steam");
            FeatureFlags.EpicIntegration = integrationString.Contains("epic");
            FeatureFlags.GOGIntegration = integrationString.Contains("gog");

            // Beta builds outside the editor force Steam on and Epic off whatever the file said;
            // GOG keeps the value read above.
            if (FeatureFlags.Beta && !FeatureFlags.InEditor)
            {
                FeatureFlags.SteamIntegration = true;
                FeatureFlags.EpicIntegration = false;
            }

            // The |= keeps support that is already on and adds it only for an exact -controller
            // argument.
            FeatureFlags.ControllerSupport |= Environment.GetCommandLineArgs().Any(a => a == "-controller");
        }
    }
}
