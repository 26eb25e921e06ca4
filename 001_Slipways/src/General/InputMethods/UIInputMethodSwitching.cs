namespace Slipways.General.InputMethods
{
    using System.Collections.Generic;
    using Canvases;
    using Gamepads;
    using Meve.Utilities;
    using Meve.Worlds.Elements;
    using Meve.Worlds.Events;
    using Meve.Worlds.Models;
    using Meve.Worlds.UI;
    using Meve.Worlds.UI.Events;
    using Meve.Worlds.UI.Extensions;
    using Meve.Worlds.Attributes;
    using Main.States;
    using Meve.Worlds;
    using Meve.Worlds.Persistence.Attributes;
    using Timing;
    using UnityEngine;
    using UnityEngine.UI;

    /**
     * Simple but this class is licking some salty water with the main game state.
     */
    [Transient]
    public class UIInputMethodSwitching : Element<UISystem>, IUIExtension, IStateSource, IRealtimeDependent,
                                          ICustomHoverLogic
    {
        public class Events
        {
            public static readonly Event<InputMethod> InputMethodSwitched = new Event<InputMethod>("InputMethodSwitched");
        }
        
        static InputMethod s_lastSeenMethod = InputMethod.MouseKeyboard;

        Latch<InputMethod> _activeMethod = InputMethod.MouseKeyboard;
        Vector3? _mousePosition;

        protected override void OnInitialize()
        {
            var startingMethod = s_lastSeenMethod;

            // Deferred to end of frame and forced so the raycaster, hover and events are set even
            // though the latch already holds a value.
            Services.Get<Timing.EofService>()
                .Schedule(() => SwitchTo(startingMethod, force: true));
        }

        public void RealtimePassed(float dt)
        {
            if (_mousePosition == null)
            {
                _mousePosition = Input.mousePosition;
            }

            // Movement under about 1.4 pixels (squared distance 2) is ignored so jitter does not
            // take control away from a gamepad.
            if ((_mousePosition.Value - Input.mousePosition).sqrMagnitude > 2.0f)
            {
                _mousePosition = Input.mousePosition;
                SwitchTo(InputMethod.MouseKeyboard);
            }
        }

        public UIResult BeforeDelivery(UIEvent evt)
        {
            // Pad input switches mode only when controller support is on; mouse scroll or click
            // always switch back.
            if (evt is UIEPadNavigate || evt is UIEPadButtonDown)
            {
                if (FeatureFlags.ControllerSupport)
                {
                    SwitchTo(InputMethod.Gamepad);
                }
            }
            else if (evt is UIEMouseScroll || evt is UIEMouseDown)
            {
                SwitchTo(InputMethod.MouseKeyboard);
            }

            // Only watches events; delivery itself is never changed.
            return UIResult.Ignored;
        }

        private void SwitchTo(InputMethod newMethod, bool force = false)
        {
            // The latch records the new value and reports whether it differed.
            bool change = _activeMethod.WasNot(newMethod);
            if (change || force)
            {
                s_lastSeenMethod = newMethod;
                
                Trigger<IStateSource>(GameState.Events.StateSourceChanged, this);

                bool mouseEnabled = newMethod == InputMethod.MouseKeyboard;

                var canvas = Services.Get<CanvasService>().MainCanvas;
                // UI raycasts are off in gamepad mode so a parked cursor cannot hover or click
                // things.
                canvas.GetComponent<GraphicRaycaster>().enabled = mouseEnabled;

                ParentModel.ForceHoverRefresh();
                
                Trigger(Events.InputMethodSwitched, newMethod);
            }
        }

        public UIResult BeforeHandlingBy(IUIAware handler, UIEvent evt)
        {
            return UIResult.Ignored;
        }

        public UIResult AfterHandlingBy(IUIAware handler, UIEvent evt)
        {
            return UIResult.Ignored;
        }

        public UIEventDelivery AfterDelivery(UIEventDelivery delivery)
        {
            return delivery;
        }

        public IEnumerable<IUIAware> HoverCandidates(bool mouseMoved, IUIAware lastPointedTo,
                                                     IReadOnlyCollection<IUIAware> mouseStack)
        {
            // Null leaves hover to the normal mouse logic; in gamepad mode the pad stack decides
            // what is pointed at.
            if (_activeMethod.Value == InputMethod.MouseKeyboard) return null; // intuit behavior from event
            if (_activeMethod.Value == InputMethod.Gamepad) return World.Only<PadStack>().ProvideHandlers(new UIEPointTo());
            throw new System.InvalidOperationException($"Unsupported input method: {_activeMethod}");
        }

        public GameStateOverrides DesiredGameState()
        {
            // Exposes the active method to game state at priority 100.
            return GameStateOverrides.Make(100)
                              .InputMethod(_activeMethod.Value);
        }
    }
}
