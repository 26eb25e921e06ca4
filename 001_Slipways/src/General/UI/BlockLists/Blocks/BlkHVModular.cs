/*
 * BlkHVModular is a view assembled from named child RectTransforms. On initialization it indexes
 * each child by GameObject name into three maps: the rect, its first text component, and the first
 * image whose object name starts with that name. Callers then fill elements by name with templated
 * text, sprites, nested block lists or background colours, and show or hide them. Each visibility
 * change calls an overridable hook. Tooltip, hover callback, cursor and interaction layer are all
 * supplied from outside through setters, and the view claims pointer events while ignoring the
 * rest.
 */
using DG.Tweening;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Cursors;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.Views;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks {

	// Fully custom Buttons! Add buttons as children, then 
	public class BlkHVModular : HeadlessView, ITooltipped, IInteractionLayerMember, ICursorOnHover {

		/// <summary>
		/// Names must be unique, since ToDictionary throws ArgumentException on a duplicate
		/// GameObject name.
		/// </summary>
		public RectTransform[] elements;
		public LayoutGroup optionalLayoutGroup;
		/// <summary>
		/// These maps are only filled in OnInitialize, and every name-based method below reads
		/// them.
		/// </summary>
		protected Dictionary<string, RectTransform> _elements;
		protected Dictionary<string, TMP_Text> _elementTexts;
		protected Dictionary<string, Image> _elementImages;

		public Func<Tooltip> TooltipFunc { get; private set; }
		public Action<bool> HoverFunc { get; private set; }

		protected override void OnInitialize() {
			// Hover changes are routed to WhenHoverChanges, which calls the callback set through
			// OnHover.
			ListenTo<bool>(Hovering.Events.HoverChanged, WhenHoverChanges, this);
			_elements = elements.ToDictionary(e => e.gameObject.name);
			// An element with no text component is stored with a null value; SetText then reports
			// it as missing. Unity's default child search skips inactive objects, so text that
			// starts inactive is not found either.
			_elementTexts = elements.ToDictionary(e => e.gameObject.name, e => e.GetComponentInChildren<TMP_Text>());
			// This relies on a naming convention: for element "Icon", an image on an object named
			// "Icon" or "IconFrame" qualifies, and the first one in hierarchy order wins.
			_elementImages = elements.ToDictionary(e => e.gameObject.name, e => e.GetComponentsInChildren<Image>().FirstOrDefault(img => img.gameObject.name.StartsWith(e.gameObject.name)));
		}

		public RectTransform Element(string elementName) {
			// An unknown name throws KeyNotFoundException from the dictionary lookup.
			return _elements[elementName];
		}
		public TMP_Text ElementText(string elementName) {
			return _elementTexts[elementName];
		}
		public Image ElementImage(string elementName) {
			return _elementImages[elementName];
		}

		public bool IsShown(string elementName) {
			return _elements[elementName].gameObject.activeSelf;
		}

		public void SetText(string elementName, string text) {
			// A null text hides the element instead of clearing it; an empty string still shows
			// the element.
			if (text is null) {
				Hide(elementName);
				return;
			}
			var element = _elementTexts[elementName];

			// Unity's == also treats a destroyed component as null, so it gets the same exception.
			if (element == null) throw new KeyNotFoundException($"No text component called {elementName} could be found.");

			element.text = G.Templating.ProcessString(text);
			Show(elementName);
		}

		public void SetBlocks(string elementName, IEnumerable<IUIBlock> blocks) {
			var element = _elements[elementName];

			// The nested block list is spawned under the element's rect, and only then is the
			// element shown.
			HVBlockList.Spawn(this, element, blocks);
			Show(elementName);
		}

		public void SetPadding(Vector4 p) {
			// Unity's RectOffset takes (left, right, top, bottom), so p is read as (top, right,
			// bottom, left). The casts truncate, so 7.9 becomes 7.
			optionalLayoutGroup.padding = new RectOffset((int)p.w, (int)p.y, (int)p.x, (int)p.z);
		}

		public void SetBGColor(string elementName, Color color) {
			var element = _elements[elementName];
			// The background is found by naming: the first image below the element whose object
			// name ends in "BG".
			var bgElement = element.GetComponentsInChildren<Image>().FirstOrDefault(img => img.gameObject.name.EndsWith("BG"));

			if (bgElement != null) {
				bgElement.color = color;
				return;
			}
			throw new KeyNotFoundException($"No 'BG' component in element {elementName} could be found.");
		}

		public void SetImage(string elementName, Sprite sprite, Vector2? size = null, bool useNativeSize = false, float? maxWidth = null, float? maxHeight = null) {
			var element = _elementImages[elementName];

			if (element == null) throw new KeyNotFoundException($"No image component called {elementName} could be found.");

			element.gameObject.SetActive(true);
			element.sprite = sprite;
			// A null sprite disables the image, and the final SetVisibility call hides the whole
			// element.
			element.enabled = sprite != null;
			if (useNativeSize && sprite != null) {
				size = sprite.rect.size;
			}

			if (size is Vector2 s) {
				// Both limits scale uniformly and keep the aspect ratio: (200, 100) with maxWidth
				// 100 becomes (100, 50), then maxHeight 40 makes it (80, 40).
				if (maxWidth is float maxW) {
					if (s.x > maxW) s *= (maxW / s.x);
				}
				if (maxHeight is float maxH) {
					if (s.y > maxH) s *= (maxH / s.y);
				}

				element.GetComponent<RectTransform>().sizeDelta = s;
				var le = element.GetComponent<LayoutElement>();
				// The LayoutElement is optional; without one, only the rect size changes.
				if (le != null) {
					le.preferredWidth = s.x;
					le.preferredHeight = s.y;
				}
			}


			SetVisibility(elementName, sprite != null);
		}

		public void SetImageProps(string elementName, System.Action<Image> setter) {
			var element = _elementImages[elementName];

			if (element == null) throw new KeyNotFoundException($"No image component called {elementName} could be found.");

			setter(element);
		}

		public void HideImage(string elementName) {
			var element = _elementImages[elementName];

			if (element == null) throw new KeyNotFoundException($"No image component called {elementName} could be found.");
			// Only the image object is hidden and the element stays active; a later SetImage
			// reactivates it.
			element.gameObject.SetActive(false);
		}

		public void Hide(string elementName) {
			SetVisibility(elementName, false);
		}
		public void Show(string elementName) {
			SetVisibility(elementName, true);
		}
		public void SetVisibility(string elementName, bool shown) {
			_elements[elementName].gameObject.SetActive(shown);
			// The hook fires on every call, even when the visibility did not change.
			WhenElementSetChanges();
		}

		protected virtual void WhenElementSetChanges() { }

		public void SetTooltip(Func<Tooltip> func) {
			TooltipFunc = func;
		}
		public void SetLayer(InteractionLayer layer) {
			this.InteractionLayer = layer;
		}

		MouseCursor ICursorOnHover.Cursor => MouseCursor;

		/// <summary>
		/// Without SetLayer, the view sits on the Dialogs interaction layer.
		/// </summary>
		public InteractionLayer InteractionLayer { get; private set; } = InteractionLayer.Dialogs;

		public MouseCursor MouseCursor { get; private set; } = MouseCursor.DefaultArrow;

		public void SetSize(float? w = null, float? h = null) {
			var le = this.GetComponent<LayoutElement>();
			if (w is float wt) le.preferredWidth = wt;
			if (h is float ht) le.preferredHeight = ht;
		}

		public void SetFlexibleSize(float? w = null, float? h = null) {
			var le = this.GetComponent<LayoutElement>();
			if (w is float wt) {
				le.flexibleWidth = wt;
				// A preferred size of -1 means unused in Unity layout, so the flexible value
				// governs that axis.
				le.preferredWidth = -1;
			}
			if (h is float ht) {
				le.flexibleHeight = ht;
				le.preferredHeight = -1;
			}
		}

		public void SetPadding(int? x = null, int? y = null) 
		{
			// Only the axes passed in change: x = 4 sets left and right to 4 and leaves top and
			// bottom as they were.
			var pad = optionalLayoutGroup.padding;
			if (x is int xv) pad.left = pad.right = xv;
			if (y is int yv) pad.bottom = pad.top = yv;
			optionalLayoutGroup.padding = pad;
		}

		public void SetCursor(MouseCursor cursor) => MouseCursor = cursor;

		public void OnHover(Action<bool> callback) => HoverFunc = callback;


		public virtual UIResult Handle(UIEvent evt) {
			// Claiming point-to events registers the view as pointed at; subclasses may override
			// this to handle more.
			if (evt is UIEPointTo pt) return UIResult.Handled;

			return UIResult.Ignored;
		}


		protected virtual void WhenHoverChanges(bool hovered) {
			HoverFunc?.Invoke(hovered);
		}

		/// <summary>
		/// A missing function or a null result both yield an empty tooltip.
		/// </summary>
		public Tooltip GenerateTooltip() => TooltipFunc?.Invoke() ?? Tooltip.Empty;
	}
}
