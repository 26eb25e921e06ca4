using DG.Tweening;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.InputMethods;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.Views;
using Slipways.Main.Costs;
using Slipways.Main.States;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks {
    // A button that might display the costs of whatever it does. For now, it will only display when hovered.
    // If there's an actual reason to display it otherwise, we could support that, I think.
    public abstract class BlkHVCostedButton : BlkHVBaseButton {

        /// <summary>
        /// Cost reporter registered with the world on mount; it asks this button for costs through
        /// GetReportedCosts whenever a change is signalled.
        /// </summary>
        private ReportsCost _reporter;

        protected abstract IEnumerable<ISingleCost> GrabCosts();

        protected override void OnMount() {
            base.OnMount();
            _reporter = World.Add(new ReportsCost(GetReportedCosts));
            // Discards the reporter once the view is discarded, so the world stops polling a
            // button that no longer exists.
            ListenTo<View>(Meve.Worlds.Views.View.Events.AfterViewDiscarded, () => _reporter.Discard(), this);
        }

        // IN THEORY, we wouldn't need this public method. In practice, the self-updating portion may need to check if it's hovered.
        public IEnumerable<ISingleCost> GetReportedCosts() {
            var canInteract = button.IsInteractable();
            // Costs are reported only while this button is hovered and interactable; otherwise the
            // result is empty, so a disabled button never previews a cost.
            if (!World.Only<Hovering>().IsHovered(this) || !canInteract) return Enumerable.Empty<ISingleCost>();
            return GrabCosts();
        }

        protected override void WhenHoverChanges(bool hovered) {
            base.WhenHoverChanges(hovered);
            // Hovering flips the result of GetReportedCosts, so the reporter must be told to
            // re-read it on every hover change.
            _reporter.SignalChange();
        }


    }

    // A gamepad icon that only displays when in gamepad mode
    public class BlkHVGamepadIcon : HeadlessView {

        public GameObject mainGob;
        public LayoutGroup layoutGroup;
        public LayoutElement layoutElement;
        public Image image;

        protected override void OnMount() {
            // Visibility follows the global input method, so it is recomputed on every global
            // state change and once right away on mount.
            World.Only<StateStack>().ListenTo<GameState>(GameState.Events.GlobalStateChanged, UpdateVisibility, this);
            UpdateVisibility();
        }

        void UpdateVisibility() {
            bool shouldBeVisible = GameState.Current.InputMethod == InputMethod.Gamepad;
            mainGob.SetActive(shouldBeVisible);
        }

        public void SetIcon(string iconName) {
            this.image.sprite = G.IconResolver.Resolve(iconName);
            // Resolve may give no sprite; the layout height is then left as it was.
            if (this.image.sprite != null) {
                // sprite total height divided by width
                var aspectRatio = this.image.sprite.rect.height / this.image.sprite.rect.width;
                this.layoutElement.preferredHeight = this.layoutElement.preferredWidth * aspectRatio;
            }
        }
    }

    public class BGamepadIcon : IUIBlock {

        string _icon;
        BlockOptions _options;

        public BGamepadIcon(PadInput input, params object[] options) {
            this._icon = input.Icon;
            this._options = new BlockOptions(options);
        }

        public void AddTo(HVBlockList list) {
            // Spawned without a parent or prefab override; the block list places it when it is
            // added.
            var blk = list.ViewSystem.SpawnHeadless<BlkHVGamepadIcon>((Transform)null, prefabName: null);
            _options.ApplyPadding(blk.layoutGroup);
            _options.ApplySizes(blk.layoutElement);
            blk.SetIcon(_icon);
            list.Add(this, blk);
        }
    }
}
