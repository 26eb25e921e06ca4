/*
 * Block that embeds an HVEngagementButtons view in a block list; when no settings are given, it
 * shows only the "steam" button at flexible width.
 */
using System.Collections.Generic;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;

namespace Slipways.General.Betatesting
{
	public class BEmbeddedWishlist : IUIBlock
	{
		HVEngagementButtons.Settings _settings;

		public BEmbeddedWishlist(HVEngagementButtons.Settings? settings = null)
		{
			_settings = settings ?? new HVEngagementButtons.Settings() {
				includedButtons = new List<string>() { "steam" },
				flexibleWidth = true
			};
		}

		public void AddTo(HVBlockList list)
		{
			var cmp = HVEngagementButtons.Spawn(list.ViewSystem, _settings);
			list.Add(this, cmp);
		}
	}
}
