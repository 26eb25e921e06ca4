/*
 * Places a sun, scaled to 0.8, inside the protostar and discards it with the view. When a saved
 * world is being restored, the structure appears at full size at once. Otherwise it stays hidden,
 * shows at 0.1 scale after one delay step, and grows to full size over 0.4 seconds starting at 1.4
 * seconds.
 */
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Timing;
using Slipways.Main.Things.Structures;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual
{
	public class VStructureProtostar : View<Structure>
	{
		protected override void OnMount()
		{
			HVSun sun = HVSun.Spawn(ViewSystem, transform, new HVSun.Settings());
			sun.transform.localScale = Vector3.one * 0.8f;
			ListenTo(Events.AfterViewDiscarded, () =>
			{
				sun.Discard();
			}, this);
			AnimateIn();
		}

		private void AnimateIn()
		{
			if (World.IsRestoring)
			{
				transform.localScale = Vector3.one;
				return;
			}
			transform.localScale = Vector3.zero;
			Delayed.After(1, () =>
			{
				// The delayed callback can fire after the view is gone, so it checks before
				// touching the transform.
				if (!WasDiscarded && !WasDestroyed)
					transform.localScale = Vector3.one * 0.1f;
			});
			transform.DoScale(1, 0.4f).SetEase(Ease.OutCirc).SetDelay(1.4f);
		}
	}
}
