/*
 * Acts as an intermediate scene. Load launches it with the name and config of the target scene,
 * and once its own setup finishes it launches that target. On early init it purges the previous
 * scene, points G at its own world and installs the bug catcher. It has no default configuration,
 * so it must be entered through Load.
 */
using DG.Tweening;
using Meve.Worlds.Models;
using Meve.Worlds.Scenes;
using Slipways.General;
using Slipways.General.Bugs;
using Slipways.Rendering.Generators;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Loading
{
    /// <summary>
    /// Loading screen scene. Loads another scene afterwards with the given configuration.
    /// </summary>
    public class LoadingScene : SceneRoot<LoadingScene.Config>
    {
        protected override Config CreateDefaultConfiguration()
        {
            // Throws, so the scene never runs without a target scene.
            throw new InvalidOperationException("LoadingScene has to be configured before use.");
        }

        protected override void OnEarlyInit()
        {
            ScenePurge.Purge();
            G.ResetWorld(World, this);
            BugCatcher.Install();
        }

        protected override IEnumerable<IModel> OnFinishUp()
        {
            // Adds no models; its only work at finish is to launch the target scene.
            Launch(Configuration.sceneName, Configuration.sceneConfig);
            return Enumerable.Empty<IModel>();
        }

        public static void Load(string scene, object config = null)
        {
            // On the first call G has no world yet, so audio fades only once a world exists, and
            // only if it provides an audio service.
            if (G.IsInitialized)
            {
                G.Audio?.FadeEverythingOut(0.5f);
            }

            Launch("LoadingScene", new Config()
            {
                sceneName = scene,
                sceneConfig = config,
            });
        }

        public class Config
        {
            public string sceneName;
            public object sceneConfig;
        }
    }
}
