/*
 * Checks a planet's name and kind. On a match with globe generation data, it triggers an animation
 * and swaps the first globe's height map for a texture taken from the spawned VEasterEggs view. It
 * then sets the sea level, re-applies the zoomed planet's generated view and plays a delayed
 * sound.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.Main.Generation;
using Slipways.Main.Things.Planets;
using Slipways.Main.Zooms.Planets;
using Slipways.Main.Zooms.Planets.Views;
using UnityEngine;

namespace Slipways.Main.Easter
{
    [SpawnsView(typeof(VEasterEggs))]
    [Meve.Worlds.Persistence.Attributes.Transient]
    public class EasterEggs : Model
    {
        public VEasterEggs EggsView
            => (VEasterEggs)MainView;

        public void CheckPlanetName(Planet planet)
        {
            // Contains on the combined string accepts any kind ID that is a substring of it.
            if (
                planet.Name == "Pico VIII"
                && "earthlike/arctic/swamp/jungle".Contains(planet.Kind.ID)
            ) {
                if (!(planet.GenerationInfo.data is GlobesData gd))
                    return;

                World.Only<ZoomedPlanet>()
                    .TriggerAnimation("ProjectBuilt");

                gd.Globes[0].material.SetTexture("_HeightMap",
                    EggsView.pico8HeightMap);
                gd.Globes[0].material.SetFloat("_SeaLevel", 0.015f);

                World.Only<ZoomedPlanet>().View<VZoomedPlanet>()
                    .ApplyGenerated();

                SoundCue.PICO8Startup.Trigger().PlayDelayed(0.4f);
            }
        }
    }
}
