using Meve.Worlds.Models;
using UnityEngine;

namespace Slipways.Main.Things.GameCameras.Control
{
    /// <summary>
    /// A controller for a specific kind of camera. Responds to user input and gives output.
    /// </summary>
    public interface ICameraController : IModel
    {
        /// <summary>
        /// Return the position the camera should move to, including offsets and resistances to hint to the camera about
        /// how it should interpolate the motion.
        /// </summary>
        /// <returns>Desired position for the camera.</returns>
        CameraPosition DesiredPosition();

        /// <summary>
        /// Priority to act on input. Higher priority controllers (e.g. models of the camera that are sleeping) are asked for a position
        /// first.
        /// </summary>
        int Priority { get; }
        
        /// <summary>
        /// Respond to user input about the camera moving.
        /// </summary>
        void MoveBy(Vector3 delta);

        /// <summary>
        /// Respond to user input about the camera zooming.
        /// </summary>
        void ZoomBy(int zoom);
    }
}
