/*
 * Shows a scrollable, centered credits window on the dialog canvas layer that closes on any
 * activation inside it. Spawn creates the headless view and runs Setup, which builds the block
 * list from a fixed table of localized headings and literal rich-text contents and then fades the
 * window in. Gamepad navigation is pointed at the scroller block, and closing fades the canvas
 * group out.
 */
using System.Collections.Generic;
using DG.Tweening;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Paged;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views
{
	[UsesPrefab("Preparation/HVCreditsWindow")]
	public class HVCreditsWindow : HeadlessView, IPageView, ISupportsPadNavigation
	{
		private HVBlockList _list;
		public RectTransform host;
		public CanvasGroup canvasGroup;
		private Settings _settings;

		public class Settings {}

		/// <summary>
		/// Each pair is a localization key for the heading and rich text shown under it;
		/// &lt;nobr&gt; keeps each name on one line, and a null entry shows the heading alone.
		/// </summary>
		private static readonly (string, string)[] CreditList = {
			("credits.everything", "Sam Rivers\n" + "<size=75%><alpha=#aa>@sam_dev</size>"),
			("credits.music_and_sound", "Lee Harper\n" + "<size=75%><alpha=#aa>@lee_sound</size>"),
			("credits.character_bg_art", "Eli Marsh"),
			("credits.localization_manager", "Nora Field"),
			("credits.localization", 
				"Nora Field\n" +  
				"Paul Grant\n" +
				"Rita Moss\n" +
				"Kim Lowe"),
			("credits.special_thanks",
				"<nobr>Nora Field,</nobr> " +
				"<nobr>Ben Carter,</nobr> " +
				"<nobr>Ian Fox,</nobr> " +
				"<nobr>Tim Reed,</nobr> " +
				"<nobr>Owen Lake,</nobr> " +
				"<nobr>Hugo Stone,</nobr> " +
				"<nobr>Max Vale,</nobr> " +
				"<nobr>Leo Brook,</nobr> " +
				"<nobr>Finn Hale,</nobr> " +
				"<nobr>Ray North,</nobr> " +
				"<nobr>Ted Quinn,</nobr> " +
				"<nobr>Vic Shaw,</nobr> " +
				"<nobr>Cal Wren,</nobr> " +
				"<nobr>Guy Frost,</nobr> " +
				"<nobr>Ned Pike,</nobr> " +
				"<nobr>Zoe Hart</nobr>, " +
				"<nobr>Ada Knox,</nobr> " +
				"<nobr>kit,</nobr> " +
				"<nobr>all players of the PICO-8, alpha and beta versions</nobr>"),
			("credits.funded_by_the_indie_fund", null),
		};

		public override Transform DetermineHost()
		{
			return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
		}

		public static HVCreditsWindow Spawn(ViewSystem views, Settings settings)
		{
			var view = views.SpawnHeadless<HVCreditsWindow>();
			view.Setup(settings);
			return view;
		}

		private void Setup(Settings settings)
		{
			_settings = settings;
			// The list is built before fading in, and any activation in it discards the whole
			// window.
			_list = HVBlockList.Spawn(this, host, GenerateBlocks());
			_list.ListenToActivations(_ => Discard(), this);
			AnimateIn();
		}

		private IEnumerable<IUIBlock> GenerateBlocks()
		{
			// Opens an 800-high scroller tagged "scroller" and a locked 700-wide container inside
			// it; the two Block.End calls at the end close them in reverse order.
			yield return new BScroller(800, "centered", true, "reference", "scroller");
			yield return new BGenericContainer("width", 700.0f, "lockWidth", true);
			bool first = true;
			foreach (var (label, contents) in CreditList)
			{
				// Adds 30 units of space between entries but none above the first, so six entries
				// produce five gaps.
				if (!first) yield return Block.Space(30.0f);
				else first = false;

				string label_text = TextStyle.CenteredMenuHeading.Apply((string)Localization.LS(label));
				if (contents != null)
				{
					label_text += RichText.ParagraphSpacer(0.2f);
					label_text += contents;
				}
				yield return new BText(label_text,
					align: TMPro.TextAlignmentOptions.Center
				);
			}
			yield return Block.End();
			yield return Block.End();
		}

		public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn)
		{
			// Finds the scroller by the "scroller" reference given in GenerateBlocks, so that name
			// must stay in sync.
			png.MoveInsideScroller(_list.FindBlock<BlkScroller>("scroller"));
		}

		private void AnimateIn()
		{
			// Alpha is reset to 0 first so the fade, which starts after 0.15 seconds, always runs
			// from fully transparent.
			canvasGroup.alpha = 0;
			Tweening.DoAlpha(canvasGroup, 1).SetDelay(0.15f);
		}

		public float AnimateClosing(PagingDirection direction)
		{
			Tweening.DoAlpha(canvasGroup, 0);
			// Returns 0.2 seconds to the paging caller as the length of the close animation.
			return 0.2f;
		}
	}
}
