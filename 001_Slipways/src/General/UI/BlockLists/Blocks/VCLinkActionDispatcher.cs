/*
 * Makes links in a TextMeshPro text act as block actions. Pointer moves track the link under the
 * cursor and switch between the arrow and hand cursors. A plain left click passes the clicked
 * link's ID to the target block list's TriggerAction. Setup must run first: it supplies the text
 * and the list and enables raycasting on the text.
 */
using System;
using Slipways.General.Cursors;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Meve.Utilities;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class VCLinkActionDispatcher : ViewComponent<Model>, IUIAware, ICursorOnHover
	{
		public class Settings
		{
			public TMP_Text linkComponent;
			public HVBlockList targetBlockList;
		}

		public void Setup(Settings settings)
		{
			_settings = settings;
			_settings.linkComponent.raycastTarget = true;
		}

		#region As Cursor On Hover

		public MouseCursor Cursor
		{
			get {
				// -1 is the no-link value and shows the default arrow.
				if (_hoveredLink.Value < 0) return MouseCursor.DefaultArrow;
				return MouseCursor.PointyHand;
			}
		}

		#endregion

		#region As UI Aware

public UIResult Handle(UIEvent evt)
		{
			switch (evt)
			{
				// Plain left clicks are consumed even when they hit no link.
				case UIEMouseDown md when md.IsLeft && md.WithoutModifiers:
					DispatchClick(md.Position);
					return UIResult.Handled;
				case UIEPointTo pt:
					int newLink;
					try
					{
						newLink = TMP_TextUtilities.FindIntersectingLink(_settings.linkComponent, pt.Position,
							Camera.current);
					}
					catch (Exception)
					{
						// Any exception from the lookup counts as no link hovered.
						newLink = -1;
					}

					// The cursor change is announced only when the hovered link index differs from
					// the last one.
					if (_hoveredLink.WasNot(newLink))
					{
						ParentView.Trigger<ICursorOnHover>(MouseCursor.Events.CursorChanged, this);
					}

					return UIResult.Handled;
			}

			return UIResult.Ignored;
		}
		
		#endregion

		#region Private

		private Settings _settings;
		private Latch<int> _hoveredLink = -1;

		private void DispatchClick(Vector2 mousePosition)
		{
			int linkIndex = TMP_TextUtilities.FindIntersectingLink(_settings.linkComponent, mousePosition, Camera.current);
			if (linkIndex < 0) return;

			TMP_LinkInfo linkInfo = _settings.linkComponent.textInfo.linkInfo[linkIndex];
			var whichAction = linkInfo.GetLinkID();

			// the link string must be a block action
			_settings.targetBlockList.TriggerAction(whichAction);
		}

		#endregion
	}
}
