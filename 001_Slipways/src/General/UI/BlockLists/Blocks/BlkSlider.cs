/*
 * Integer slider block for block lists. BSlider keeps the settings and spawns a BlkSlider. Its
 * Setup sets the range from 0 to maximum and the initial value, renders the description from
 * descriptionFn through templating, plays a sound when hover changes and registers gamepad
 * handling. Holding the stick sideways past 0.8 steps the value by one, at most once every 0.13
 * seconds.
 */
using DG.Tweening;
using Meve.Worlds;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;
using Slipways.Main;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Meve.Worlds.UI.Events;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlkSlider : HeadlessView, IFindableComponent, IHoverableView, ICursorOnHover, ISupportsPad
	{
		public Slider slider;
		public TMP_Text descriptionText;
		/// <summary>
		/// The slider value is cut to an int by truncation.
		/// </summary>
		public int CurrentValue => (int) slider.value;
		public PadAware PadLogic { get; private set; }

		private BSlider.Settings _settings;
		
		public void Setup(BSlider.Settings settings)
		{
			_settings = settings;

			slider.minValue = 0;
			slider.maxValue = _settings.maximum;
			slider.value = _settings.initial;

			UpdateDescription();
			ListenTo<bool>(Hovering.Events.HoverChanged, () => SoundCue.ButtonHover.Play(), this);

			SetupGamepad();
		}
		
		
		public void SetTo(int value)
		{
			slider.value = value;
		}

		public void TickOnce(int delta)
		{
			// The value is clamped to the slider range, e.g. 5 + 1 with a maximum of 5 stays 5.
			slider.value = Mathf.Clamp(slider.value + delta, slider.minValue, slider.maxValue);
			SoundCue.ButtonHover.Trigger().Exclude("slider_tick").Play();
		}

		#region Globals

		public object ReferenceId => _settings.referenceId;
		public MouseCursor Cursor => MouseCursor.PointyHand;

		public UIResult Handle(UIEvent evt)
		{
			return UIResult.Ignored;
		}

		#endregion

		#region Private

		private void UpdateDescription()
		{
			int currentValue = (int) slider.value;
			// Without a descriptionFn the description is empty.
			var descriptionFn = _settings.descriptionFn?.Invoke(currentValue) ?? "";
			descriptionText.text = G.Templating.ProcessString(descriptionFn);
		}
		
		private void InternalValueChanged()
		{
			int currentValue = (int) slider.value;
			UpdateDescription();
			_settings.whenValueChanged?.Invoke(currentValue);
		}
		
		private const float GamepadRepeatSpeed = 0.13f;
		private float _lastGamepadTick = 0f;

		private void SetupGamepad()
		{
			PadLogic = PadAware.Setup(this, pa =>
			{
				pa.Transform(transform);
				pa.Stick(0, 1, 4).Handle(evt =>
				{
					// Inside the ±0.8 dead zone the repeat timer is reset, so a push past 0.8
					// ticks only once 0.13 seconds have passed since the stick was last in the
					// dead zone.
					if (Mathf.Abs(evt.StickPosition.x) <= 0.8f)
					{
						_lastGamepadTick = Time.time;
						return UIResult.Ignored;
					}

					// The step is +1 beyond 0.8 and -1 beyond -0.8; the dead zone check above
					// guarantees that one of them applies.
					int delta = (evt.StickPosition.x > 0.8f ? 1 : 0) +
					            (evt.StickPosition.x < -0.8f ? -1 : 0);

					if (Time.time - _lastGamepadTick > GamepadRepeatSpeed)
					{
						TickOnce(delta);
						_lastGamepadTick = Time.time;
					}
					
					// The event is handled even while throttled, so held stick events are consumed
					// between ticks.
					return UIResult.Handled;
				});
			});
		}

		#endregion
	}
	
	public class BSlider : IUIBlock
	{
		public class Settings
		{
			public string referenceId = "";
			public int initial;
			public int minimum;
			public int maximum = 5;
			public System.Func<int, string> descriptionFn;
			public System.Action<int> whenValueChanged;
		}

		public BSlider(Settings settings)
		{
			_settings = settings;
		}

		public void AddTo(HVBlockList list)
		{
			var btn = list.ViewSystem.SpawnHeadless<BlkSlider>();
			btn.Setup(_settings);
			list.Add(this, btn);
		}
		
		private Settings _settings;
	}
}
