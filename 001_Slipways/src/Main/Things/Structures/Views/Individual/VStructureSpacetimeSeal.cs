/*
 * Drives a spacetime seal's animator and looping sounds from three states: intact, in danger and
 * broken. DetermineState reads the "active" flag and the months left. UpdateView passes the state
 * to the animator on every change but crossfades sounds only when the latched state moves. The two
 * loops are indexed by state: index 0 is the presence loop for intact and index 1 the danger loop
 * for in danger. The broken state silences both and plays a one-off break sound.
 */
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Maths;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Structures;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual
{
	public class VStructureSpacetimeSeal : View<Structure>
	{
		private const int SealIntact = 0;
		private const int SealInDanger = 1;
		private const int SealBroken = 2;

		public Animator animator;
		public int warningThreshold = 12;

		private List<PlayingSound> _sounds = new List<PlayingSound>();
		private Latch<int> _shownState = new Latch<int>(SealIntact);

		protected override void OnMount()
		{
			Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
			_shownState.Value = DetermineState();
			G.Audio.QueueUp(StartSound);
			UpdateView();
		}

		private void StartSound()
		{
		    foreach (SoundCue cue in new[] { SoundCue.SealPresence, SoundCue.SealDanger })
			{
				var loop = cue.Trigger().Loop().EmitFrom(transform, true);
				// _sounds.Count is 0 for the first cue and 1 for the second, so only the loop
				// whose index equals the current state starts audible.
				float relevance = _shownState.Value == _sounds.Count ? 1 : 0;
				PlayingSound ps = loop.Fade(relevance).Play();
				_sounds.Add(ps);
			}
		}

		private void UpdateView()
		{
		    int state = DetermineState();
			animator.SetInteger("State", state);
			if (_shownState.WasNot(state))
			{
				TransitionSound(_shownState.Previous, _shownState.Value);
			}
		}

		private int DetermineState()
		{
		    bool active = Target.CustomData.GetAsOr("active", true);
		    int duration = Target.CustomData.GetAsOr("months_left", 1000);
			// Missing data counts as active with 1000 months left. With the default threshold of
			// 12, 13 months is intact and 12 is in danger.
			if (!active) return SealBroken;
			else if (duration > warningThreshold) return SealIntact;
			else return SealInDanger;
		}

		private void TransitionSound(int oldState, int newState)
		{
			// Sounds start through the audio queue, so a transition before they exist is skipped;
			// StartSound then picks up the current state itself.
			if (_sounds.Count == 0) return;
		    if (oldState == SealIntact || oldState == SealInDanger)
			{
				_sounds[oldState].FadeTo(0, 0.2f);
			}
		    if (newState == SealIntact || newState == SealInDanger)
			{
				_sounds[newState].FadeTo(1, 0.2f);
			}
			if (newState == SealBroken)
			{
			    SoundCue.SealBreak.Trigger().EmitFrom(transform, false).Play();
			}
		}
	}
}
