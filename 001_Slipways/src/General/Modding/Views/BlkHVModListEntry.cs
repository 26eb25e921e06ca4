/*
 * Shows one mod row in the mod list. Its buttons only send text actions such as "toggle:<id>" to
 * the owning block list, so the admin view handles the actual changes. UpdateFrom redraws the
 * name, selection highlight, enabled check mark, version or load-error marker from the current mod
 * and admin state.
 */
using Meve.Extensions;
using Meve.Utilities;
using Slipways.General.Modding.Mods;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.Views;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.Localizations;
using Meve.Worlds.Views;
using Slipways.Rendering.Generators;

namespace Slipways.General.Modding.Views
{
    public class BlkHVModListEntry : HeadlessView, IFindableComponent
    {
        /// <summary>
        /// Shared by all instances, so each mount gets a distinct ReferenceId such as "mod:0",
        /// "mod:1".
        /// </summary>
        private static int s_counter = 0;

        public TMP_Text nameText;
        public Button selectionButton;
        public Button checkboxButton;
        public Button upButton, downButton;
        public Image selectionBG;
        public Image checkMark;

        private VModListAdmin _view;
        private UnloadedMod _mod;
        private HVBlockList _list;

        public UnloadedMod Mod => _mod;
        public object ReferenceId { get; private set; }

        protected override void OnMount()
        {
            ReferenceId = $"mod:{s_counter++}";

            // Handlers read _mod when clicked, so they use whatever mod UpdateFrom last set.
            selectionButton.onClick.AddListener(() => { _list.TriggerAction($"select:{_mod.Id}"); });
            checkboxButton.onClick.AddListener(() => { _list.TriggerAction($"toggle:{_mod.Id}"); });
            upButton.onClick.AddListener(() => { _list.TriggerAction($"up:{_mod.Id}"); });
            downButton.onClick.AddListener(() => { _list.TriggerAction($"down:{_mod.Id}"); });

            BindButton(upButton, "mods.tooltip.move_up");
            BindButton(downButton, "mods.tooltip.move_down");
            BindButton(checkboxButton, "mods.tooltip.enable_disable");
        }

        private void BindButton(Button btn, string tooltipId)
        {
            HVEmbeddedButton.Bind(this, btn, ViewSystem, new HVEmbeddedButton.Settings()
            {
                tooltip = (_) => Tooltip.With(Localization.LS(tooltipId), -1f, null, null, TextStyle.TooltipLight, 0.3f)
            });
        }

        /// <summary>
        /// Must run before UpdateFrom can work, since UpdateFrom reads _view.
        /// </summary>
        public void SetupFrom(HVBlockList list, UnloadedMod mod, VModListAdmin view)
        {
            _list = list;
            _view = view;
            UpdateFrom(mod);
        }

        public void UpdateFrom(UnloadedMod mod)
        {
            _mod = mod;
            nameText.text = RichText.StripTags(mod.Name);
            // A selected row gets a half-transparent background; an unselected one gets a fully
            // transparent one.
            selectionBG.color = selectionBG.color.WithAlpha(_view.IsSelected(_mod) ? 0.5f : 0);
            checkMark.enabled = _view.IsActive(_mod);
            nameText.text += "<space=0.5em>";
            
            var err = mod.LoadingError;
            // An error recorded by the mod list counts as a load failure for display, alongside
            // the mod's own loading error.
            var errFromList = World.Only<ModList>().ErrorFor(mod.Id);

            if (err != null || errFromList != null)
            {
                nameText.text += TextStyle.TooltipWarning.Apply(Localization.LS("mods.failed_to_load.short"));
                nameText.color = UIColors.NegativeValue;
            }
            else
            {
                nameText.color = Color.white;
                nameText.text += TextStyle.TooltipLightComment.Apply(mod.Version ?? "");
            }

            // Only the mod's own loading error disables the checkbox; an error from the mod list
            // alone leaves it clickable.
            checkboxButton.interactable = err == null;
        }
    }
}
