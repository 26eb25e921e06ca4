/*
 * Builds one action button for a node popup, either in a colonize style (full or mini) or as an
 * icon action square. Its enabled state comes from affordability, which the target's
 * ActionPermission effects can override. The tooltip contents are built once, but the tooltip's
 * side is chosen each time it is shown. Hovering spawns an overlay of the action's influences on
 * the target node, and clicking or leaving removes it.
 */
using System;
using System.Linq;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General.Cursors;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Costs;
using Slipways.Main.Empires;
using Slipways.Main.GameActions;
using UnityEngine;
using UnityEngine.UI;
using Slipways.Main.Things.Nodes.Effects;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Views {

	public class BNodeActionButton : IUIBlock {

		public enum ButtonType {
			Colonize = 0,
			MiniColonize = 1,
			Action = 2,
			BigAction = 3,
		}

		private ButtonType _type;
		private NodeAction _action;
		private VNodeInfluences _influencesView;
		private object _secondaryAction;

		public BNodeActionButton(NodeAction action, ButtonType type, object secondaryAction = null) {
			_action = action;
			_type = type;
			_secondaryAction = secondaryAction;
		}
		
		public void AddTo(HVBlockList list) {

			Component widget = null;

			switch(_type) {
				case ButtonType.Colonize:
				case ButtonType.MiniColonize:
					widget = MakeColonize(list, _type);
					break;
				case ButtonType.Action:
				case ButtonType.BigAction:
					widget = MakeAction(list, _type);
					break;
			}

			// Only reached for a ButtonType value outside the four named members, since every
			// named case assigns a widget.
			if(widget == null) {
				throw new InvalidOperationException($"Unrecognized button type: {_type}.");
			}

			list.Add(this, widget);
		}

		private Component MakeColonize(HVBlockList list, ButtonType type) {

			// The mini variant uses the "mini" prefab and counts as pinned. It hides the cost and
			// offers unpin instead of pin on the gamepad secondary button.
			var prefabName = "BlkHVColonizeButton" + (type == ButtonType.MiniColonize ? "mini" : "");
			var isPinning = type == ButtonType.MiniColonize;

			var widget = list.ViewSystem.SpawnHeadless<BlkHVActionButton>(null, prefabName);

			var empire = _action.World.Only<Empire>();
			var cost = _action.Cost;
			var permission = Permission.Yes();
			if(!cost.IsAffordable(empire)) {
				permission = permission.Disallow(Localization.LS("action.cannot_afford"));
			}
			// Any disallowing rule replaces the affordability result, so the player sees the
			// rule's message. If no rule disallows, an unaffordable result is kept.
			permission = CheckActionRules(permission);

			var mainText = _action.LTags.WithSize(1.2f);
			var costDiscription = cost.LimitTo<ResourceCost>().Description();

			widget.SetText("MainText", mainText);

			if(type != ButtonType.MiniColonize) {
				widget.SetText("Cost", costDiscription);
				widget.SetGamepadLabel("pin_option", "secondary");
			} else {
				widget.SetGamepadLabel("unpin_option", "secondary");
			}

			widget.SetGamepadLabel("colonize", "main");

			widget.SetEnabled(permission);
			widget.SetNodeAction(_action);
			widget.SetAction(list, _action);
			if(_secondaryAction != null) {
				widget.SetSecondaryAction(list, _secondaryAction);
			}
			widget.SetCursor(MouseCursor.PointyHand);
			widget.SetTooltip(MakeTooltipGenerator(widget, permission, isPinning));
			widget.OnHover(HoverChanged);
			widget.OnClick(() => {
				HoverChanged(false);
			});
			widget.SkipAnimations();

			return widget;
		}
		
		private Component MakeAction(HVBlockList list, ButtonType type) {

			var widget = list.ViewSystem.SpawnHeadless<BlkHVActionButton>(null, "BlkHVNodeActionSquare");

			var empire = _action.World.Only<Empire>();
			var cost = _action.Cost;
			var permission = Permission.Yes();
			if(!cost.IsAffordable(empire)) {
				permission = permission.Disallow(Localization.LS("action.cannot_afford"));
			}
			permission = CheckActionRules(permission);

			// An action with no tag text shows its resource cost instead, with zero amounts
			// skipped.
			var mainText = _action.LTags ?? cost.LimitTo<ResourceCost>().Description(CostDescriptionFlags.SkipZero);
			var icon = _action.Icon();
			if(icon != null) {
				var imageSize = 40f;
				// Planet-shot sprites are drawn at 35 instead of 40.
				if(icon.name.StartsWith("Sprite_PlanetShot")) imageSize = 35f;
				widget.SetImage("MainImage", icon, null, true, imageSize, imageSize);
			} else {
				widget.HideImage("MainImage");
			}

			if(type == ButtonType.BigAction) {
				widget.SetSize(66, 68);
			}

			widget.SetText("Cost", mainText);
			widget.SetGamepadLabel("perform_action", "main");

			widget.SetEnabled(permission);
			widget.SetNodeAction(_action);
			widget.SetAction(list, _action);
			widget.SetCursor(MouseCursor.PointyHand);
			widget.SetTooltip(MakeTooltipGenerator(widget, permission, false, Tooltip.Direction.Up));
			widget.OnHover(HoverChanged);
			widget.OnClick(() => {
				HoverChanged(false);
			});
			widget.SkipAnimations();

			return widget;
		}

		/// <summary>
		/// Checks the ActionPermission effects of every quality on the target, and returns the
		/// first one that disallows. Later rules are not checked after that.
		/// </summary>
		private Permission CheckActionRules(Permission original) {
			foreach(var rule in _action.Target.GetQualities().SelectMany(q => q.GetEffects(_action.Target)).OfType<ActionPermission>()) {
				var p = rule.Check(_action);
				if(!p.Allowed) {
					return p;
				}
			}
			return original;
		}

		private Func<Tooltip> MakeTooltipGenerator(Component button, Permission permission, bool pinned, Tooltip.Direction? presetDirection = null) {

			// The blocks are captured when the button is built, so later permission changes do not
			// reach the tooltip.
			var blocks = _action.TooltipBlocks(permission, pinned);

			return () => {
				// A popup anchored past x = 1500 opens the tooltip to the left, otherwise to the
				// right. A preset direction, such as Up for action squares, overrides this choice.
				var direction = GetCorrespondingPopupTransform(button).anchoredPosition.x > 1500 ? Tooltip.Direction.LeftWithTopsAligned : Tooltip.Direction.RightWithTopsAligned;
				var positionOverride = presetDirection ?? direction;
				var offset = Vector2.zero;
				if(positionOverride == Tooltip.Direction.LeftWithTopsAligned) {
					offset = Vector2.left * 5;
				} else if(positionOverride == Tooltip.Direction.RightWithTopsAligned) {
					offset = Vector2.right * 5;
				} else {
					offset = Vector2.up * 2;
				}
				return new Tooltip {
					contents = blocks.ToList(),
					direction = positionOverride,
					offset = offset,
					width = 250,
					padding = new Vector4(0, 8, 8, 8),
					delay = pinned ? 0.3f : 0
				};
			};
		}

		private RectTransform GetCorrespondingPopupTransform(Component button) {
			return button.GetComponentInParent<VNodePopup>().transform as RectTransform;
		}

		/// <summary>
		/// Hover-in does nothing for actions without influences, or when the target is null or
		/// discarded. At most one overlay exists per button. Hover-out discards it and clears the
		/// field, so the next hover spawns a new one.
		/// </summary>
		private void HoverChanged(bool hovered) {

			if(hovered) {

				if(!_action.Influences.Any()) return;

				// Unity's object bool conversion also treats an already destroyed overlay as
				// absent.
				if(!_influencesView) {
					var node = _action.Target;
					if(node != null && !node.WasDiscarded) {
						_influencesView = node.NodeView.ViewSystem.SpawnView<VNodeInfluences>(node);
						_influencesView.Show(_action.Influences);
					}
				}

			} else {

				if(_influencesView) {
					_influencesView.Discard();
					_influencesView = null;
				}

			}

		}

	}

}
