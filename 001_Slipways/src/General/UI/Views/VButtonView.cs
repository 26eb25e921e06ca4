/*
 * Base for button views: it routes clicks to ExecuteAction, keeps the button's interactable flag
 * in step with ShouldBeEnabled whenever the target model or the state stack changes, and spawns a
 * VButtonHotkey when a subclass supplies a binding. Hotkey presses come back through
 * SimulateClick, which drives the real button so they share the click path.
 */
using System.Collections;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.States;
using Slipways.General.Audio;
using Slipways.General.Keybindings;
using Slipways.General.UserConfiguration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Slipways.General.UI.Views
{
    public abstract class VButtonView<T> : View<T>, IButtonView where T : IModel
    {
        public Button button;

        protected override void OnInitialize()
        {
            button.onClick.AddListener(OnClick);
            Target.ListenTo(Model.Events.AfterChanged, UpdateView, owner: this);
            World.Only<Main.States.StateStack>().ListenTo(Model.Events.AfterChanged, UpdateView, owner: this);
            UpdateView();

            if (HotKeyBinding is { } binding)
            {
                var hotkeyBridge = ViewSystem.SpawnView<VButtonHotkey>(Target);
                hotkeyBridge.Setup(binding, this);
            }
        }

        protected abstract void ExecuteAction();

        protected virtual Setting<TwoSlotKeyBinding> HotKeyBinding => null;
        protected virtual bool ShouldBeEnabled => true;

        void OnClick()
        {
            // Clicks are rechecked against ShouldBeEnabled, including the ones SimulateClick
            // produces.
            if (!ShouldBeEnabled)
                return;
            SoundCue.ButtonClick.Play();
            ExecuteAction();
        }

        public void SimulateClick()
        {
            StartCoroutine(CoSimulateClick());
        }

        /// <summary>
        /// Sends the pointer events a real click would, holding the press for 0.05 seconds between
        /// down and up; the click event then reaches onClick and so OnClick.
        /// </summary>
        IEnumerator CoSimulateClick()
        {
            var pointer = new PointerEventData(EventSystem.current);
            var buttonGob = button.gameObject;
            ExecuteEvents.Execute(buttonGob, pointer, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute(buttonGob, pointer, ExecuteEvents.pointerDownHandler);
            yield return new WaitForSeconds(0.05f);
            ExecuteEvents.Execute(buttonGob, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(buttonGob, pointer, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.Execute(buttonGob, pointer, ExecuteEvents.pointerExitHandler);
        }

        protected virtual void UpdateView() => button.interactable = ShouldBeEnabled;
    }
}
