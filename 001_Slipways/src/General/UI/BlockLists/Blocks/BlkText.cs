/*
 * Text block for block lists. BText collects the text and optional style, margins, reference,
 * alignment, minimum height, prefab and font size. AddTo spawns a BlkText, templates and colours
 * the text, and applies each option that was set. BlkText can later swap its text through
 * templating and fade its alpha over 0.15 seconds.
 */
using DG.Tweening;
using Meve.Extensions;
using Meve.Utilities;
using Slipways.General.Animations;
using Slipways.Main;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlkText : MonoBehaviour, IFindableComponent, IFadeableComponent
	{
		public TMP_Text contents;
		public object ReferenceId { get; set; }

		public void ChangeText(string text)
		{
			contents.text = G.Templating.ProcessString(text);
		}

		public Tween FadeOut()
		{
			return Tweening.DoAlpha(contents, 0f, 0.15f);
		}

		public Tween FadeIn(bool forced = false)
		{
			// A forced fade-in starts from transparent, so the fade shows even when the text is
			// already opaque.
			if (forced) contents.color = contents.color.WithAlpha(0f);
			return Tweening.DoAlpha(contents, 1f, 0.15f);
		}
	}

	public class BText : IUIBlock
	{
		public BText(string text, float? margins = null, Vector2? marginsXY = null, Vector4? margins4 = null, TextStyle style = null, string reference = null, string prefabOverride = null, TextAlignmentOptions? align = null, float? size = null)
		{
			_text = text;
			_prefab = prefabOverride;
			_textSize = size;
			
			if (style != null) _text = style.Apply(_text);
			
			// Only the first non-null margin form is used, checked in the order margins,
			// marginsXY, margins4.
			if (margins != null) _margins = Vector4.one * margins;
			else if (marginsXY != null)
			{
				var c = marginsXY.Value;
				// For example, marginsXY (4, 2) becomes (4, 2, 4, 2).
				_margins = new Vector4(c.x, c.y, c.x, c.y);
			}
			else if (margins4 != null)
			{
				var c = margins4.Value;
				// The components are rotated so that w comes first, e.g. (1, 2, 3, 4) becomes (4,
				// 1, 2, 3).
				_margins = new Vector4(c.w, c.x, c.y, c.z);
			}
			if (reference != null) SetReference(reference);
			if (align is { } anchor) SetAlignment(anchor);
		}

		public BText SetAlignment(TextAlignmentOptions anchor)
		{
			_alignment = anchor;
			return this;
		}

		public BText SetMinimumHeight(float pixels)
		{
			_minHeight = pixels;
			return this;
		}
		
		public BText SetReference(object reference)
		{
			_reference = reference;
			return this;
		}

		public void AddTo(HVBlockList list)
		{
			var txt = Block.SpawnUI<BlkText>(_prefab);
			var which = G.Templating.ProcessString(_text);
			txt.contents.text = which.WithColor(UIColors.Text);

			if (_margins is { } c) txt.contents.margin = c;

			// Text blocks that follow one another get a -8 space that pulls them closer together.
			if (list.PrecedingBlock is BText)
			{
				list.AddSpace(this, -8f);
			}
			
			if (_reference != null) txt.ReferenceId = _reference;
			if (_minHeight is { } h)
			{
				txt.gameObject.AddComponent<LayoutElement>().minHeight = h;
			}
			if (_alignment is { } a) txt.contents.alignment = a;
			if (_textSize is { } ts) txt.contents.fontSize = ts;
			list.Add(this, txt);
		}

		private string _text;

		private Vector4? _margins;
		private object _reference;
		private TextAlignmentOptions? _alignment;
		private float? _minHeight;
		private string _prefab;
		private float? _textSize;
	}
}
