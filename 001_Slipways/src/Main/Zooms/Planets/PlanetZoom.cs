/*
 * Runs the planet closeup zoom. Construction attaches a sound-balance element and a ZoomedPlanet
 * element for the planet. Creation plays the enter cue, points the closeup camera at the planet
 * and dismisses open UI, tooltips and banners. While active, it supplies game-state overrides that
 * block saving and disable map and HUD interaction. Quit sets FinishingUp, which drops those
 * overrides, plays the exit animation and discards the zoom once the camera's deactivation tween
 * completes. Project choices arriving through RespondToActions are issued as build commands.
 */
using DG.Tweening;
using Meve.Randomizing;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Slipways.Closeups.Scenes.PlanetCloseup.Models;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.Localizations;
using Slipways.General.Maths;
using Slipways.General.Timing;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Empires.Messages;
using Slipways.Main.Easter;
using Slipways.Main.SpecOps;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Connections.Kinds;
using Slipways.Main.Things.GameCameras.Control;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Projects;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Planets.Views;
using Slipways.Main.Things.Routes;
using Slipways.Main.Zooms.Planets.Views;
using UnityEngine;

namespace Slipways.Main.Zooms.Planets
{
	[Transient]
	[SpawnsView(typeof(VZoomedPlanetInfo), isMainView: false)]
	[SpawnsView(typeof(VCloseupEngineSounds), isMainView: false)]
	public class PlanetZoom : Model, INodeZoom, IStateSource
	{
		public Planet Planet { get; }
		INode INodeZoom.Node => Planet;

		/// <summary>
		/// Set by Quit and never cleared here; it makes later Quit calls return early and empties
		/// the overrides from DesiredGameState.
		/// </summary>
		public bool FinishingUp { get; private set; }

		public PlanetZoom(Planet planet)
		{
			Planet = planet;
			AddElement(new CloseupSoundBalance());
			AddElement(new ZoomedPlanet(planet));
		}

		protected override void OnCreate()
		{
			G.Audio.Play(SoundCue.CloseupEnter);
			World.Only<CloseupCameraController>().Activate(Planet);
			
			Trigger(GameState.Events.UIDismissed, this);
			Trigger(GameState.Events.TooltipsDismissed, this);
			World.Only<Messaging>().DismissAllBanners();
		}

		public void Quit()
		{
			// Later calls during the outro stop here, so the spin sync, events, sound and camera
			// deactivation happen once.
			if (FinishingUp)
				return;

			var planetView = Planet.View<VPlanet>();
			// Copies the closeup's spin angle back to the map planet view, so the map planet
			// resumes at the same rotation.
			Element<ZoomedPlanet>().View<VZoomedPlanet>().SyncTo(planetView);

			FinishingUp = true;
			// Raised after FinishingUp is set, so re-reading DesiredGameState already yields the
			// lifted restrictions.
			Trigger(GameState.Events.StateSourceChanged, this);
			AnimationEvents.TriggerAnimation(this, "Out");
			G.Audio.Play(SoundCue.CloseupLeave);
			// Discard waits for the camera tween to finish, so the zoom and its views stay alive
			// through the exit transition.
			World.Only<CloseupCameraController>().Deactivate()
				.OnComplete(() => Discard());
		}

		public void RespondToActions(object action)
		{
			// Only a ProjectKind action does anything: it becomes a BuildProject for this planet
			// issued through the CommandIssuer; other actions are ignored.
			if (action is ProjectKind projectKind)
			{
				var buildProject = new BuildProject(World, projectKind, Planet);
				World.Only<CommandIssuer>().Issue(buildProject);
            
				// VZoomedPlanet registers its build sound, glow and particles under the same
				// "ProjectBuilt" name.
				AnimationEvents.TriggerAnimation(Element<ZoomedPlanet>(), "ProjectBuilt");
				TriggerChange();
			}
		}

		public GameStateOverrides DesiredGameState()
		{
			// The overrides object is returned even while finishing up, just without the closeup
			// restrictions, so they lift as soon as Quit begins.
			var overrides = GameStateOverrides.Make(10);
			if (!FinishingUp)
				overrides
					.BlockSaving()
					.Audio(G.Audio.FindSnapshot("CloseupView"))
					.Hide(CanvasLayer.Labels)
					.Tuck(HUDPart.Tabs, HUDPart.Messages, HUDPart.Shelf)
					.Disable(InteractionLayer.MapObjects)
					.Disable(InteractionLayer.MapScrolling)
					.Disable(InteractionLayer.HUD);

			return overrides;
		}
	}
}
