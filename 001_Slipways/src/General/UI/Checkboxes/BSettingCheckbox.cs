/*
 * Block adding a checkbox bound to a boolean user setting. Each click plays a sound, flips the
 * stored value and redraws the checkmark.
 */
using Slipways.General.Audio;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration;

namespace Slipways.General.UI.Checkboxes;

public class BSettingCheckbox : IUIBlock
{
	private UserSettings _settings;
	private Setting<bool> _setting;
	
	public BSettingCheckbox(UserSettings settings, Setting<bool> setting)
	{
		_settings = settings;
		_setting = setting;
	}
	
	public void AddTo(HVBlockList list)
	{
		var blk = list.ViewSystem.SpawnHeadless<BlkHVCheckbox>(null, "BlkHVSettingCheckbox");

		blk.OnClick(() =>
		{
			SoundCue.ButtonClick.Play();
			var value = _settings.Get(_setting);
			_settings.Change(_setting, !value);
			// Re-reads the setting after the change so the checkmark shows the stored value.
			blk.ShowState(_settings.Get(_setting));
		});
		
		blk.ShowState(_settings.Get(_setting));
		blk.SetTooltip(_setting.GetTooltipGenerator());
		
		list.Add(this, blk);
	}
}
