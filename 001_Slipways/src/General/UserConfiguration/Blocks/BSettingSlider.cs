/*
 * Shows a float setting as an integer-step slider. NumberToStep maps the stored value onto step
 * positions 0..Steps within the scope's range. StepToNumber maps a step back so it can be labelled
 * with the scope's ValueFormat and written through UserSettings.Change on every slider move.
 */
using UnityEngine;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;


namespace Slipways.General.UserConfiguration.Blocks
{
    public class BSettingSlider : IUIBlock
    {
        public UserSettings UserSettings { get; }
        public Setting<float> Setting { get; }
        public SettingScope.NumberRange Scope { get; }
        
        public BSettingSlider(UserSettings allSettings, Setting<float> setting, SettingScope.NumberRange scope)
        {
            UserSettings = allSettings;
            Setting = setting;
            Scope = scope;
        }
        
        public void AddTo(HVBlockList list)
        {
            var promise = list.ViewSystem.SpawnHeadless<BlkSlider>(prefabName: "Settings/BlkSettingSlider");

            var settings = new BSlider.Settings
            {
                initial = NumberToStep(UserSettings.Get(Setting)),
                minimum = 0,
                maximum = Scope.Steps,
                descriptionFn = StepToDescription,
                whenValueChanged = ApplyStep
            };
            
            promise.Setup(settings);
            
            list.Add(this, promise);
        }

        private void ApplyStep(int step)
        {
            var desiredValue = StepToNumber(step);
            UserSettings.Change(Setting, desiredValue);
        }

        private string StepToDescription(int step)
        {
            var asNumber = StepToNumber(step);
            return Scope.ValueFormat(asNumber);
        }

        public int NumberToStep(float number)
        {
            // InverseLerp clamps to 0..1, so out-of-range values land on the end steps. For
            // example, with range 0..1 and 20 steps, 0.37 gives 0.37 × 20 = 7.4, which rounds to
            // step 7.
            return Mathf.RoundToInt(Mathf.InverseLerp(Scope.Minimum, Scope.Maximum, number) * Scope.Steps);
        }

        public float StepToNumber(int step)
        {
            // This inverts NumberToStep up to rounding: step 7 of 20 over 0..1 gives 0.35, not the
            // original 0.37.
            return Mathf.Lerp(Scope.Minimum, Scope.Maximum, (float)step / Scope.Steps);
        }
    }
}
