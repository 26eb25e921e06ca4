using DG.Tweening;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.Animations;
using System;
using Meve.Worlds.UI.Extensions;
using System.Text.RegularExpressions;

namespace Slipways.General.UI.BlockLists.Blocks {
	// A clickable link of Text.
	public class BlkHVLinkText : HeadlessView, IFindableComponent, IFadeableComponent {



		public TMP_Text contents;

		public void Setup(HVBlockList list) {
			var dispatcher = this.GetComponent<VCLinkActionDispatcher>();

			dispatcher.Setup(new VCLinkActionDispatcher.Settings() {
				linkComponent = this.contents,
				targetBlockList = list
			});
		}

		public object ReferenceId { get; set; }

		public void ChangeText(string text) {
			// Text runs through the templating processor, so template markup in the string is
			// expanded before display.
			this.contents.text = G.Templating.ProcessString(text);
		}

		public Tween FadeOut() => Tweening.DoAlpha(this.contents, 0f);

		public Tween FadeIn(bool forced = false) {
			if (forced) {
				// A forced fade-in starts from full transparency instead of the current alpha.
				this.contents.color = this.contents.color.WithAlpha(0);
			}
			return Tweening.DoAlpha(this.contents, 1f);
		}

	}


	public class BLinkText : IUIBlock {

		private string _text;
		private Vector4? _margins;
		private object _reference;
		private TextAlignmentOptions? _alignment;
		private float? _minHeight;
		private string _prefab;
		private float? _textSize;

		public BLinkText(
			string text,
			float? margins = null,
			Vector2? marginsXY = null,
			Vector4? margins4 = null,
			TextStyle style = null,
			string reference = null,
			string prefabOverride = null,
			TextAlignmentOptions? align = null,
			float? size = null
			) {

			this._text = text;
			this._prefab = prefabOverride;
			this._textSize = size;
			if (style != null) {
				this._text = style.Apply(this._text);
			}
			if (margins != null) {
				// Only one margin form is used, checked in this order: a uniform value, then x/y,
				// then four values.
				this._margins = Vector4.one * margins;
			} else if (marginsXY != null) {
				this._margins = new Vector4(marginsXY.Value.x, marginsXY.Value.y, marginsXY.Value.x, marginsXY.Value.y);
			} else if (margins4 != null) {
				// Reorders the four given components into the order TMP_Text.margin expects;
				// callers pass w, x, y, z as the first, second, third and fourth margin.
				this._margins = new Vector4(margins4.Value.w, margins4.Value.x, margins4.Value.y, margins4.Value.z);
			}
			if (reference != null) {
				this.SetReference(reference);
			}
			if (align is TextAlignmentOptions a) {
				this.SetAlignment(a);
			}
		}

		private static readonly Regex RLink = new Regex(@"<link>([^<]*)</link>");
		public static string StyleLinksAndAddActions(string text, TextStyle style, params string[] actions) {
			var index = 0;
			text = RLink.Replace(text, match => {
				var inner = match.Groups[1].Value;
				inner = style.Apply(inner);
				// Links beyond the supplied actions get an empty action; e.g. three links with two
				// actions leave the third with "".
				var action = index < actions.Length ? actions[index] : "";
				index++;
				// The bare link tag is rewritten into a TMP link carrying its action id, which the
				// link dispatcher reads.
				return $"<link=\"{action}\">{inner}</link>";
			});
			return text;
		}



		public BLinkText SetAlignment(TextAlignmentOptions anchor) {
			this._alignment = anchor;
			return this;
		}
		public BLinkText SetMinimumHeight(float pixels) {
			this._minHeight = pixels;
			return this;
		}

		public BLinkText SetReference(object reference) {
			this._reference = reference;
			return this;
		}

		public void AddTo(HVBlockList list) {
			var blk = list.ViewSystem.SpawnHeadless<BlkHVLinkText>((Transform)null, prefabName: this._prefab);

			// The dispatcher must be bound to the list before the text is set, so clicked links
			// reach this list.
			blk.Setup(list);

			var processed = G.Templating.ProcessString(this._text);
			blk.contents.text = processed.WithColor(UIColors.Text);

			if (this._margins is Vector4 margins) {
				blk.contents.margin = margins;
			}

			// Consecutive link texts are pulled 8 units closer together by a negative spacer.
			if (list.PrecedingBlock is BLinkText) {
				list.AddSpace(this, -8f);
			}

			if (this._reference != null) {
				blk.ReferenceId = this._reference;
			}

			if (this._minHeight is float minheight) {
				// Adds a new LayoutElement each time; the prefab is assumed to have none carrying
				// a minimum height.
				var le = blk.gameObject.AddComponent<LayoutElement>();
				le.minHeight = minheight;
			}

			if (this._alignment is TextAlignmentOptions align) {
				blk.contents.alignment = align;
			}

			if (this._textSize is float textSize) {
				blk.contents.fontSize = textSize;
			}

			list.Add(this, blk: blk);

		}
	}
}
