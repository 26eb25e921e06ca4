/*
 * Shows a structure zoom as a dialog-layer overlay. Mounting focuses the main camera on the
 * structure unless minimize-motion is set, spawns a full-screen modal blocker and plays the open
 * sound. Any dismissal plays the close sound, triggers the Out animation and discards the zoom.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.UI.DumbElements;
using Slipways.General.UserConfiguration;
using Slipways.Main.Things.GameCameras.Control;
using Slipways.Main.States.Interactions;
using Slipways.Main.Zooms.Structures;

namespace Slipways.Main.Zooms.Structures
{
	[NoPrefab]
	public class VStructureZoom : View<StructureZoom>
	{
		public override UnityEngine.Transform DetermineHost() =>
			Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

		protected override void OnMount()
		{
			// With minimize motion on, the camera stays where it is and only the overlay appears.
			if (!SettingKinds.MinimizeMotion.Grab(World))
				World.Only<MainCameraController>().EnterFocus(this, Target.Structure);

			var dialogLayer = Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
			// Every click, zooming and Escape dismiss the zoom through WhenDismissed; clicks other
			// than the left one go on to the map too.
			HVModalBlocker.Spawn(
				views: ViewSystem, 
				parent: dialogLayer, 
				moveUnder: null, 
				whenDismissed: WhenDismissed,
				passthroughEvents: HVModalBlocker.EventTypes.OtherClicks,
				dismissalEvents: HVModalBlocker.EventTypes.All,
				interactionLayer: InteractionLayer.Dialogs,
				owner: this
			);
        
			SoundCue.TabOpened.Play();
		}

		private bool WhenDismissed(HVModalBlocker.EventTypes _)
		{
			SoundCue.TabClosed.Play();
			AnimationEvents.TriggerAnimation(Target, "Out");
			Target.Discard();
			// Always true, so every dismissal event closes the zoom.
			return true;
		}
	}
}
