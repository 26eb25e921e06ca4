/*
 * Extension methods that make a view play a sound whenever an event fires, by listening on the
 * view's GenericTarget with the view as the listener's owner.
 */
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using System;

namespace Slipways.General.Audio
{
	public static class AudioHelpers
	{
		public static void WireSound<T>(this IView view, Event<T> evt, SoundCue cue)
		{
			view
				.GenericTarget
				.ListenTo(evt, () => G.Audio.Play(cue), owner: view);
		}

		/// <summary>
		/// The request is built fresh on each firing, so it can reflect state at that moment.
		/// </summary>
		public static void WireSound<T>(this IView view, Event<T> evt, Func<SoundRequest> sound)
		{
			view
				.GenericTarget
				.ListenTo(evt, () => G.Audio.Play(sound()), owner: view);
		}

		/// <summary>
		/// This overload passes the event's payload to the factory, which can pick the sound from
		/// it.
		/// </summary>
		public static void WireSound<T>(this IView view, Event<T> evt, Func<T, SoundRequest> sound)
		{
			view
				.GenericTarget
				.ListenTo<T>(evt, t => G.Audio.Play(sound(t)), owner: view);
		}
	}
}
