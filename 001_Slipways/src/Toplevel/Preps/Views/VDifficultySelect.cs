/*
 * Renders the difficulty choice of UIMDifficultySelect on the dialogs layer as a heading and a row
 * of mutually exclusive tabs inside a block list. The tabs come from a combobox model over the
 * Preparations selections bag, keyed by the model's StorageKey. A pick is therefore stored there
 * and then passed through WhenDifficultySet to ReactToSelection on the model. Each option callback
 * receives the level id as an object and looks the level up in OfferedLevels again. Gamepad
 * navigation scans the block list created on mount.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Paged;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Difficulties;
using System.Collections;
using Slipways.General.Persistence;
using UnityEngine;
using Slipways.General.Animations;
using Slipways.Main.Scripts;
using Meve.Utilities;
using Slipways.General.InputMethods;

namespace Slipways.Toplevel.Preps.Views
{
    [UsesPrefab("Preparation/VDifficultySelect")]
    public class VDifficultySelect : View<UIMDifficultySelect>, IPageView, ISupportsPadNavigation
    {
        public RectTransform mainTransform;
        public RectTransform container;
        public CanvasGroup group;
        
        private HVBlockList _list;

        override public Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }

        protected override void OnMount()
        {
            Target.Positioning?.ApplyTo(mainTransform);
            
            _list = HVBlockList.Spawn(this, container, GenerateBlocks());
            AnimateIn();
        }
        
        IEnumerable<IUIBlock> GenerateBlocks()
        {
            // Heading
            string title = Localization.LS("menus.main_menu.difficulty");
            var titleStyle = TextStyle.CenteredMenuHeading;
            yield return Block.Text(title, style: titleStyle);
            yield return Block.Space(-2f);
            
            // Setting
            yield return new BMutexTabs(CreateComboboxModel());
        }

        IComboboxData CreateComboboxModel()
        {
            var selections = World.Only<Preparations>().Selections;
            var options = Target.OfferedLevels.Select(lv => lv.Id).ToList();
            // The default passed to the combobox is the level flagged IsDefault, the same one
            // UIMDifficultySelect falls back to when the stored id is invalid.
            var def = Target.OfferedLevels.First(lv => lv.IsDefault).Id;
            var script = new SavedBag.BagComboScript() {
                optionEnabled = OptionEnabled,
                optionToString = OptionToLabel,
                optionToTooltip = OptionTooltip,
                whenSelected = WhenDifficultySet,
            };
            return selections.ComboboxModel(this, Target.StorageKey, options, def, script);
        }

        string OptionToLabel(object d)
        {
            var level = Target.OfferedLevels.First(lv => lv.Id == (string)d);
            // The short label is tried first with an empty fallback: for a level id easy, an empty
            // difficulty.easy.short_label falls back to the full difficulty.easy text.
            string label = Localization.LS("difficulty." + level.Id + ".short_label", "");
            if(string.IsNullOrEmpty(label))
            {
                label = Localization.LS("difficulty." + level.Id);
            }
            return label;
        }
        
        bool OptionEnabled(object d)
        {
            var level = Target.OfferedLevels.First(lv => lv.Id == (string)d);
            // Available is used as a bool, so a level whose permission is denied is reported to
            // the combobox as disabled.
            return level.Available;
        }

        Tooltip OptionTooltip(object d)
        {
            var level = Target.OfferedLevels.First(lv => lv.Id == (string)d);
            string tt = Localization.LS("difficulty." + level.Id + ".tooltip");
            tt = TextStyle.TooltipLight.Apply(tt);
            // For a locked level, the permission's reasons are appended one per line as a warning
            // paragraph after the description.
            if(!level.Available)
            {
                tt += RichText.ParagraphSpacer(0.2f);
                tt += TextStyle.TooltipWarning.Apply(level.Available.Reasons.JoinToString("\n"));
            }
            string quoted = DifficultyTooltips.DifficultyDetails(new(level.Id));
            // Extra difficulty details are appended only when DifficultyTooltips returns some for
            // this id. The result is a 400-wide tooltip shown below the option.
            if(quoted != null)
            {
                tt += RichText.ParagraphSpacer(0.6f);
                tt += quoted;
            }
            return Tooltip.With(tt, 400, dir: Tooltip.Direction.Down, offset: Vector2.down*5);
        }
        
        void WhenDifficultySet(object d)
        {
            var level = Target.OfferedLevels.First(lv => lv.Id == (string)d);
            Target.ReactToSelection(level);
        }
        
        void AnimateIn()
        {
            group.alpha = 0;
            // Alpha is reset to 0 first, so the fade always starts from hidden and begins after
            // the model's Delay.
            group.DoAlpha(1, 0.2f).SetDelay(Target.Delay);
        }
        
        public float AnimateClosing(PagingDirection direction)
        {
            group.DoAlpha(0, 0.2f);
            return 0;
        }
        
        public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn)
        {
            png.ScanItemsFrom(_list, "difficulty");
        }
    }
}
