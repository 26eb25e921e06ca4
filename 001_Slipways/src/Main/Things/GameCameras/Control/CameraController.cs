/*
 * Holds one static event, PriorityChanged, whose payload is an ICameraController.
 */
using Meve.Worlds.Events;

namespace Slipways.Main.Things.GameCameras.Control
{
	public static class CameraController
	{
		public static class Events
		{
			public static readonly Event<ICameraController> PriorityChanged
				= new Event<ICameraController>("PriorityChanged");
		}
	}
}
