/*
 * Drives a three-segment button with left, middle and right parts, each a text plus a container
 * transform. ForAll runs one callback over the three pairs in left, middle, right order, each with
 * its own value; text, visibility, widths, paddings and flex are all set this way. A click plays
 * the click sound, then runs the registered callbacks. SetAction makes one click trigger an action
 * object through the list, and that object also serves as ReferenceId. A hover plays a sound only
 * while the button is interactable, then passes the hover state to the optional hover callback.
 */
using System;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.Audio;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.States.Interactions;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlkHVSegmentedButton : HeadlessView, ITooltipped, IUIAware, IFindableComponent, IInteractionLayerMember
	{

		public object Action { get; private set; }
		public Func<Tooltip> TooltipFunc { get; private set; }
		public Action<bool> HoverFunc { get; private set; }
		public InteractionLayer InteractionLayer { get; private set; } = InteractionLayer.Dialogs;
		/// <summary>
		/// Stays null until SetAction runs, so lookups by reference cannot find the button before
		/// that.
		/// </summary>
		public object ReferenceId => Action;

		public Button button;
		public TextMeshProUGUI leftText;
		public TextMeshProUGUI middleText;
		public TextMeshProUGUI rightText;

		public RectTransform leftC;
		public RectTransform middleC;
		public RectTransform rightC;
		public Image[] btnImages;

		protected override void OnInitialize()
		{
			ListenTo<bool>(Hovering.Events.HoverChanged, WhenHoverChanges);
		}

		public void Show(string left, string middle, string right, bool enabled)
		{
			var tpl = G.Templating;
			ForAll((TextMeshProUGUI t, RectTransform c, string str) => {

				// An empty segment keeps its text assignment below, but the container's Image, if
				// it has one, turns fully transparent so its background disappears.
				if (string.IsNullOrEmpty(str))
				{
					var img = c.GetComponent<Image>();
					if (img != null) img.color = Color.clear;
				}
				
				t.text = tpl.ProcessString(str, null);
			}, left, middle, right);

			SetEnabled(enabled);
		}

		public void HideSegments(bool left, bool middle, bool right)
		{
			ForAll((_, c, hidden) => c.gameObject.SetActive(!hidden), left, middle, right);

		}

		public void SetEnabled(bool enabled)
		{
			// The UIDisabler gets the inverse flag while the button's interactable state follows
			// enabled, so both stay in step. WhenHoverChanges reads interactable to decide on the
			// hover sound.
			GetComponent<UIDisabler>().Switch(!enabled);
			button.interactable = enabled;
		}
		public void SetTooltip(Func<Tooltip> func)
		{
			TooltipFunc = func;
		}

		public void SetTint(Color tint)
		{
			foreach (var btnImg in btnImages)
			{
				// Only RGB comes from the tint; each image keeps its own alpha.
				btnImg.color = tint.WithAlpha(btnImg.color.a);
			}
		}

		public void SetWidth(float pixels)
		{
			var layout = GetComponent<LayoutElement>();
			layout.preferredWidth = pixels;
			// Fixes the whole button's preferred width. It sets flexibleWidth to -1 (unset) here
			// and on all three containers, so no segment stretches.
			layout.flexibleWidth = -1;
			
			ForAll((_, c, v) => c.GetComponent<LayoutElement>().flexibleWidth = v, -1f, -1f, -1f);
		}

		public void SetHeight(float percentage)
		{
			// Multiplies the current preferred height, so repeated calls compound: two calls with
			// 0.5 leave 25% of the original.
			GetComponent<LayoutElement>().preferredHeight *= percentage;
		}

		public void SetWidths(float? left, float? middle, float? right)
		{
			ForAll((_, c, v) =>
			{
				// A null value leaves that segment's width unchanged; the same null rule applies
				// in SetPaddings and SetFlex.
				if (v.HasValue) c.GetComponent<LayoutElement>().preferredWidth = v.Value;
			}, left, middle, right);
		}

		public void SetPaddings((float, float)? left, (float, float)? middle, (float, float)? right)
		{
			ForAll((_, c, v) =>
			{
				if (v.HasValue)
				{
					var (l, r) = v.Value;
					// Left and right padding are cast to int, dropping any fraction, and top and
					// bottom are always 0. For example, (4.7, 2) becomes left 4, right 2.
					c.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset((int)l, (int)r, 0, 0);
				}
			}, left, middle, right);
		}

		public void SetFlex(float? left, float? middle, float? right)
		{
			ForAll((_, c, v) =>
			{
				if (v.HasValue) c.GetComponent<LayoutElement>().flexibleWidth = v.Value;
			}, left, middle, right);
		}

		public void SetAction(HVBlockList list, object action)
		{
			// Throws when an action is already set, so each button carries one list action at
			// most.
			if (Action != null) throw new InvalidOperationException("Action can only be set once per button.");

			Action = action;

			OnClick(() => list.TriggerAction(action));
		}

		public void SetInteractionLayer(InteractionLayer layer) => InteractionLayer = layer;

		public void OnClick(Action callback)
		{
			button.onClick.AddListener(() =>
			{
				SoundCue.ButtonClick.Play();
				callback();
			});
		}
		public void OnHover(Action<bool> callback) => HoverFunc = callback;
		public UIResult Handle(UIEvent evt)
		{
			// Claims only pointer-to events; every other event is Ignored.
			if (evt is UIEPointTo)
			{
				return UIResult.Handled;
			}
			
			return UIResult.Ignored;
		}

		private void WhenHoverChanges(bool hovered)
		{
			if (hovered && button.interactable) SoundCue.ButtonHover.Play();
			HoverFunc?.Invoke(hovered);
		}
		
		public Tooltip GenerateTooltip() => TooltipFunc?.Invoke() ?? Tooltip.Empty;
		private void ForAll<T>(Action<TextMeshProUGUI, RectTransform, T> act, T vLeft, T vMid, T vRight)
		{
			foreach (var (t, c, v) in new (TextMeshProUGUI, RectTransform, T)[]{(leftText, leftC, vLeft), (middleText, middleC, vMid), (rightText, rightC, vRight)})
			{
				act(t, c, v);
			}
		}
		
	}

}
