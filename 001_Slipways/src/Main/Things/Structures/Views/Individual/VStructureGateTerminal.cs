/*
 * Shows a gate terminal as unfinished or finished depending on whether its industry kind is
 * "active_terminal". It plays ship particles only when the terminal is active, the Empire's
 * "active_terminals" count is exactly 5, and at least one person is connected. A "Ping" animation
 * plays the built sound and pops the model from 1.25 scale back to 1 over 0.2 seconds.
 */
using DG.Tweening;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.Main.Empires;
using Slipways.Main.Things.Structures;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual
{
	public class VStructureGateTerminal : View<Structure>
	{
		public Transform container;
		public GameObject unfinishedView;
		public GameObject finishedView;
		public ParticleSystem shipParticles;

		protected override void OnMount()
		{
			Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
			AnimationEvents.Animate(this, "Ping", ReactToPing);
			UpdateView();
		}
		
		private void UpdateView()
		{
		    bool condition1 = Target.Industry.Kind.ID == "active_terminal";
		    bool condition2 = World.Only<Empire>().CustomData.GetAsOr("active_terminals", 0) == 5;
		    bool condition3 = Target.CustomData.GetAsOr("connected_people", 0) > 0;
            bool showShip = condition1 & condition2 & condition3;
		    unfinishedView.SetActive(!condition1);
			finishedView.SetActive(condition1);
			// The isPlaying checks keep repeated model changes from restarting or re-stopping the
			// particles.
			if (showShip && !shipParticles.isPlaying)
			{
				shipParticles.gameObject.SetActive(true);
				shipParticles.Play();
			}
			else if (!showShip && shipParticles.isPlaying)
			{
				shipParticles.Stop();
				shipParticles.gameObject.SetActive(false);
			}
		}

		private void ReactToPing()
		{
			SoundCue.StructureBuilt.Play();
			container.localScale = Vector3.one * 1.25f;
			container.DoScale(1, 0.2f).SetEase(Ease.OutCirc).SetId(this);
		}
	}
}
