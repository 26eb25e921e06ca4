/*
 * Abstract base for node popup views: exposes a block list and a framing rectangle, plus hooks for
 * immediate discard and gamepad reactivation.
 */
using Meve.Worlds.Views;
using static Slipways.General.G;
using Slipways.General.UI.BlockLists;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Views
{
	public abstract class VNodePopup : View<UIMNodePopup>
	{
		public abstract HVBlockList BlockList { get; }
		public abstract RectTransform FramingTransform { get; }

		public abstract void DiscardImmediately();
		public abstract void ReactivateForGamepad();
	}
}
