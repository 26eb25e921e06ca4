/*
 * Drives one looping ship-engine sound for the planet closeup. Guided ship views report thrust
 * volume. Each report can raise a shared level, scaled by how far the ship sits in front of or
 * behind the zoomed planet. Every frame, the loop's fade follows that level while it decays toward
 * zero.
 */
using Meve.BuiltinServices;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Closeups.Scenes.PlanetCloseup.Models;
using Slipways.General.Audio;
using Slipways.General.Maths;
using UnityEngine;

namespace Slipways.Main.Zooms.Planets.Views
{
	[NoPrefab]
	public class VCloseupEngineSounds : View<PlanetZoom>
	{
		private float _volume;
		private PlayingSound _sound;
		private Camera _camera;

		protected override void OnMount()
		{
			_camera = Services.Get<CameraService>().Camera;
			_sound = SoundCue.ShipEngines.Trigger().Loop().DieWith(this).Play();
			_sound.SetFade(_volume);
			World.EventSystem.ListenTo<VGuidedShip.ShipSoundData>(
				selector: Meve.Worlds.Events.EventSelector.ThingsOfType<VGuidedShip>(),
				key: VGuidedShip.Events.ReportThrustVolume,
				owner: this,
				handler: BumpVolume);
		}

		private void Update()
		{
			_sound.SetFade(_volume);
			_volume = _volume.DtLerp(0, 0.9f);
		}

		private void BumpVolume(VGuidedShip.ShipSoundData soundData)
		{
			var gateVirtualPos = Target.Element<ZoomedPlanet>().MainView.transform.position;

			var realPos = _camera.transform.InverseTransformPoint(soundData.source.position);
			var gatePos = _camera.transform.InverseTransformPoint(gateVirtualPos);

			var depth = realPos.z - gatePos.z;
			// Depth is compared in camera space: +0.2 maps to factor 0.35 and -0.4 to 1.3, so
			// nearer ships are louder; depth -0.1 gives 0.5 and then 0.825.
			var distanceFactor = Mathf.InverseLerp(+0.2f, -0.4f, depth);
			distanceFactor = Mathf.Lerp(0.35f, 1.3f,distanceFactor);

			var potentialVolume = soundData.thrustVolume * distanceFactor;
			// Only reports louder than the current level count, and even those move it partway, so
			// many quiet ships don't stack.
			if (potentialVolume > _volume)
				_volume = _volume.DtLerp(potentialVolume, 0.6f);
		}
	}
}
