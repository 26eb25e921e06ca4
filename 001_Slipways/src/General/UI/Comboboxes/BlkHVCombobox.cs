/*
 * Combobox view that shows the selected option's text on a button and, on a click or gamepad
 * Accept, opens an HVComboOptions popup listing the options. Setup stores the list and data, then
 * keeps the text in step through the data's change listener. Subclasses override UpdateText,
 * SetEnabled and Popup to restyle the box or configure the popup.
 */
using Meve.Enums;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Tooltips;
using Slipways.Main.States.Interactions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Meve.Worlds.Attributes;
using System;
using Slipways.General.UI.DumbElements;

namespace Slipways.General.UI.Comboboxes
{
    public class BlkHVCombobox : HeadlessView, IUIAware, ICursorOnHover, IInteractionLayerMember, ISupportsPad, IFindableComponent
    {
        public TMP_Text selectedTextbox;
        public Button unityButton;
        public TMP_Text optionalTitleTextbox;

        public HVBlockList BlockList { get; private set; }
        public IComboboxData Data { get; private set; }
        public object ReferenceId { get; set; }

        public virtual void SetEnabled(bool enabled)
        {
            unityButton.interactable = enabled;
        }

        /// <summary>
        /// Data is assigned before UpdateText runs, because UpdateText reads it.
        /// </summary>
        public virtual void Setup(HVBlockList list, IComboboxData data)
        {
            BlockList = list;
            Data = data;
            UpdateText();
            Data.ListenToChanges(UpdateText);
            // The hover sound plays only when the pointer enters, not when it leaves.
            ListenTo<bool>(Hovering.Events.HoverChanged, WhenHovered, this);
            unityButton.onClick.AddListener(Popup);
            SetupGamepad();
        }

        private void WhenHovered(bool hovered)
        {
            if (hovered)
            {
                SoundCue.ButtonHover.Play();
            }
        }

        protected virtual void UpdateText()
        {
            // The base view tints the text with the standard UI text colour; subclasses may
            // replace this.
            selectedTextbox.text = RichText.WithColor(Data.OptionToString(Data.SelectedOption), UIColors.Text);
        }

        public virtual void SetTitle(string title)
        {
            // The title textbox is optional on the prefab. Without it, the title is dropped.
            if (optionalTitleTextbox != null)
            {
                optionalTitleTextbox.text = G.Templating.ProcessString(title);
            }
        }

        protected virtual void Popup()
        {
            SoundCue.ButtonClick.Play();
            HVComboOptions.Spawn(this, new HVComboOptions.Settings());
        }

        /// <summary>
        /// Pointing and mouse-down events are claimed as handled by this view. Every other event is
        /// ignored.
        /// </summary>
        public UIResult Handle(UIEvent evt)
        {
            if (evt is UIEPointTo)
            {
                return UIResult.Handled;
            }
            else if (evt is UIEMouseDown)
            {
                return UIResult.Handled;
            }

            return UIResult.Ignored;
        }
        public MouseCursor Cursor
        {
            get
            {
                // A non-interactable button shows the plain arrow instead of the pointing hand.
                if (!unityButton.interactable)
                {
                    return MouseCursor.DefaultArrow;
                }

                return MouseCursor.PointyHand;
            }
        }

        public PadAware PadLogic { get; private set; }

        private void SetupGamepad()
        {
            // For gamepads, the button's transform is the focus target and it can be hovered.
            // Accept opens the popup and shows a "select" hint.
            PadLogic = PadAware.Setup(this, (pa) => {
                pa.Transform(unityButton.transform);
                pa.SupportsHover();
                pa.Button(PadBtn.Accept)
                  .Hint("select", HintPriority.Action)
                  .Do(Popup);
            });
        }

        /// <summary>
        /// The box belongs to the Dialogs interaction layer, while its popup uses AlwaysAvailable.
        /// </summary>
        public InteractionLayer InteractionLayer { get; private set; } = InteractionLayer.Dialogs;
    }
}
