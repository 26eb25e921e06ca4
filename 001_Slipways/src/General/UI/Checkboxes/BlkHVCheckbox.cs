/*
 * Checkbox view around a Unity Button. Hover plays a sound, OnClick listeners run on click,
 * ShowState toggles the checkmark object, and tooltips are built on demand from a stored
 * generator. The gamepad Accept button invokes the same onClick, so pad and mouse share one path.
 */
using System;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.UI.Tooltips;
using Slipways.Main.States.Interactions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.Checkboxes;

	public class BlkHVCheckbox : HeadlessView, IHoverableView, IUIAware, IInteractionLayerMember, ICursorOnHover, ITooltipped, ISupportsPad
	{
		public Button unityButton;
		public Image checkmark;
		public TMP_Text labelText;
		public Transform gamepadArea;
		private Func<Tooltip> _tooltip;
		
		protected override void OnMount()
		{
			this.ListenTo<bool>(Hovering.Events.HoverChanged, WhenHovered, this);
			SupportGamepad();
		}

		private void WhenHovered(bool hovered)
		{
			if (hovered) Audio.SoundCue.ButtonHover.Play();
		}
		public MouseCursor Cursor => MouseCursor.PointyHand;
		public UIResult Handle(UIEvent evt) => UIResult.Ignored;
		
		public void OnClick(Action action)
		{
			// Each call adds another listener, and earlier ones stay registered.
			unityButton.onClick.AddListener(() => action());
		}
		
		public void ShowState(bool active)
		{
			checkmark.gameObject.SetActive(active);
		}

		public void SetText(string text)
		{
			// Text passes through template processing before display.
			labelText.text = G.Templating.ProcessString(text);
		}
		
		public void SetTooltip(Func<Tooltip> tooltipFunc)
		{
			_tooltip = tooltipFunc;
		}

		/// <summary>
		/// Returns Tooltip.Empty when no generator has been set.
		/// </summary>
		public Tooltip GenerateTooltip() => _tooltip?.Invoke() ?? Tooltip.Empty;
		
		public PadAware PadLogic { get; private set; }
		
		private void SupportGamepad()
		{
			PadLogic = PadAware.Setup(this, pa =>
			{
				pa.Transform(gamepadArea);
				pa.SupportsHover();
				pa.Button(PadBtn.Accept)
					.Hint("toggle", HintPriority.Action)
					.Do(() => unityButton.onClick.Invoke());
			});
		}

		public InteractionLayer InteractionLayer { get; private set; } = InteractionLayer.Dialogs;
	}
