/*
 * Model-side element for a modal prompt that holds the explanation text and an optional cancel
 * callback. As a state source, it asks at priority 10 for saving to be blocked, for HUD and
 * map-object interaction to be disabled, and for the tabs and messages to be tucked away.
 */
using System;
using JetBrains.Annotations;
using Meve.Collections;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Things.ModalOps.Views;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;

namespace Slipways.Main.Things.ModalOps
{
	[Transient, SpawnsView (typeof(VModalUI), once: true)]
	public class ModalUI : Element <IModel>, IStateSource
	{
		public LocalizedString Explanation { get; }
		public Func <bool> WhenCancelled { get; }

		[UsedImplicitly]
		public bool IsCancellable => WhenCancelled != null;

		public ModalUI (
			LocalizedString explanation,
			Func <bool> whenCancelled = null
		) {
			Explanation = explanation;
			WhenCancelled = whenCancelled;
		}

		/// <summary>
		/// Returns false when no callback was given, so a missing callback counts as a refused
		/// cancel.
		/// </summary>
		public bool Cancel ()
			=> WhenCancelled?.Invoke () ?? false;

		public GameStateOverrides DesiredGameState ()
			=> GameStateOverrides.Make (priority: 10)
				.BlockSaving ()
				.Disable (InteractionLayer.HUD)
				.Disable (InteractionLayer.MapObjects)
				.Tuck (HUDPart.Tabs, HUDPart.Messages);
	}
}
