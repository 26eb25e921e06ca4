/*
 * Renders one BTableRow as a row view. Setup picks the RowStyling whose key matches the row's
 * style. It clones the template column once per BTableRow.Column and places each clone by
 * normalized anchor, pixel offset and pivot alignment. It then fills or removes each clone's text
 * and icon, destroys the template, and subscribes to hover changes. Hover moves the background
 * between the style's unlit and lit colours, and rows styled "header" get no gamepad setup.
 */
using System;
using System.Linq;
using DG.Tweening;
using Meve.Enums;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Gamepads;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Slipways.General.UI.BlockLists.Blocks
{

	public class BlkHVTableRow : HeadlessView, ITooltipped, IUIAware, ISupportsPad
	{
		
		[Serializable]
		public class RowStyling
		{
			public string key;
			public Color unlitBgColor;
			public Color litBgColor;
			public string textStyle;
		}

		public Image bg;
		public RowStyling[] rowStyles;

		public RectTransform host;
		public BlkTableColumn template;
		
		public PadAware PadLogic { get; private set; }
	
		private BTableRow _row;
		private RowStyling _rowStyle;
		private bool _padNavigable = true;

		public void Setup(HVBlockList list, BTableRow row)
		{
			_row = row;

			// First throws when no RowStyling has the row's key. BTableRow defaults to "normal",
			// so rowStyles needs at least that key.
			_rowStyle = rowStyles.First(rs => rs.key == row.RowStyle);
			// Navigation is decided here from the style key alone; BTableRow.PadNavigable is not
			// read.
			_padNavigable = _rowStyle.key != "header"; // Table headers are not navigable
			bg.color = _rowStyle.unlitBgColor;

			foreach (var columnDetail in row.Columns)
			{
				var obj = Instantiate(template.gameObject, host, false);
				var c = obj.GetComponent<BlkTableColumn>();

				// Setting anchorMin and anchorMax to the same point pins the column to a fraction
				// of the row width. For example, Position 0.75 on an 800-pixel row anchors at 600,
				// and Offset 10 shifts it to 610.
				c.mainTransform.anchorMin = new Vector2(columnDetail.Position, 0.5f);
				c.mainTransform.anchorMax = new Vector2(columnDetail.Position, 0.5f);
				c.mainTransform.anchoredPosition = new Vector2(columnDetail.Offset, 0f);
				
				// The pivot x equals Alignment, so with 1 the text and icon end at the anchor,
				// with 0 they start there, and with 0.5 they are centred on it.
				c.textTransform.pivot = c.iconTransform.pivot = new Vector2(columnDetail.Alignment, 0.5f);

				if (columnDetail.Text != null)
				{
					var text = columnDetail.Text;
					
					text = G.Templating.ProcessString(text, null);

					if (!string.IsNullOrEmpty(_rowStyle.textStyle))
					{
						text = RichEnum.ValueByName<TextStyle>(_rowStyle.textStyle).Apply(text);
					}

					c.text.text = text;
					
					// Text that contains link tags gets a dispatcher that sends link clicks to
					// this block list.
					if (text.Contains("<link="))
					{
						AttachDynamicComponent<VCLinkActionDispatcher>(c).Setup(new ()
						{
							linkComponent = c.text,
							targetBlockList = list
						});
					}
				}
				else
				{
					Destroy(c.text.gameObject);
				}

				if (columnDetail.Icon != null)
				{
					G.IconResolver.SetOnImage(c.icon, columnDetail.Icon, 28);
					
					// An icon name that the resolver cannot resolve has its image object removed,
					// as if no icon had been given.
					if (G.IconResolver.Resolve(columnDetail.Icon) == null)
					{
						Destroy(c.icon.gameObject);
					}
				}
				else
				{
					Destroy(c.icon.gameObject);
				}
			}

			// The template is destroyed only after the loop, because every column is cloned from
			// it; destroying it also keeps it from showing as an extra column.
			Destroy(template.gameObject);

			ListenTo<bool>(Hovering.Events.HoverChanged, WhenHovered);

			SetupGamepad();
		}

		private void WhenHovered(bool hovered)
		{
			// A style whose lit and unlit colours are equal gets neither the highlight animation
			// nor the hover sound.
			if (_rowStyle.litBgColor == _rowStyle.unlitBgColor) return;

			AnimateHighlight(hovered ? 1 : 0);
			if (hovered) SoundCue.ButtonHover.Trigger().Exclude(0).Play();
		}

		public UIResult Handle(UIEvent evt)
		{
			if (evt is UIEPointTo)
			{
				return UIResult.Handled;
			}
			
			return UIResult.NotHandledPreventFurther;
		}
		
		public Tooltip GenerateTooltip()
		{
			var txt = _row.TooltipFunc?.Invoke();
			if (string.IsNullOrEmpty(txt))
			{
				return Tooltip.Empty;
			}

			return Tooltip.With(txt, 400, Tooltip.Direction.Up, null, TextStyle.TooltipLight);
		}

		private void AnimateHighlight(float howMuch)
		{
			DOTween.Kill(this);
			
			// howMuch 1 gives the lit colour and 0 the unlit colour; the tween runs for 0.1
			// seconds.
			var color = Color.Lerp(_rowStyle.unlitBgColor, _rowStyle.litBgColor, howMuch);
			bg.DoColor(color, 0.1f);
		}
		
		private void SetupGamepad()
		{
			// Header rows return here, which leaves PadLogic null for them.
			if (!_padNavigable) return;
			
			PadLogic = PadAware.Setup(this, pa =>
			{
				pa.SupportsHover();
				pa.Transform(transform);
			});
		}

	}

}
