using Slipways.General.Maths;
using UnityEngine;

namespace Slipways.Main.Things.GameCameras.Control
{
    /// <summary>
    /// Describes the visual position of an <see cref="T:Slipways.Main.Things.GameCameras.Control.ICameraController">ICameraController</see>.
    /// </summary>
    public struct CameraPosition
    {
        /// <summary>
        /// The world point the camera looks at.
        /// </summary>
        public Vector3 focusOn;
        /// <summary>
        /// The camera's offset from the focus point.
        /// </summary>
        public Vector3 offset;
        /// <summary>
        /// How strongly the focus movement is damped while interpolating.
        /// </summary>
        public float focusResistance;
        /// <summary>
        /// How strongly the offset movement is damped while interpolating.
        /// </summary>
        public float offsetResistance;
        public LerpTarget<float> fov;
    }
}
