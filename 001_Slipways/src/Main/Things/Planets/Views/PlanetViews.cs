/*
 * Builds a planet view's rotation: a spin of the given angle around Y, then a fixed -70 degree
 * tilt around X.
 */
using Meve.Randomizing;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.Main.Generation;
using Dorsadex;
using UnityEngine;

namespace Slipways.Main.Things.Planets.Views
{
    public static class PlanetViews
    {
        public static Quaternion RotationFromAngle(float spinAngle)
        {
            return Quaternion.Euler(-70, 0, 0) * Quaternion.Euler(0, spinAngle, 0);
        }
    }
}
