/*
 * A UI extension that stops events from reaching views whose interaction layer is disabled in the
 * current GameState. It keeps its own copy of the state, which it replaces whenever StateStack
 * raises GlobalStateChanged. Only the per-handler check does any work; the other three hooks pass
 * events and deliveries through unchanged.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.States.Interactions
{
    [Transient]
    public class RespectInteractionLayers : Element<UISystem>, IUIExtension
    {
        /// <summary>
        /// A state with no props reports every layer as enabled, so nothing is blocked before the
        /// first GlobalStateChanged arrives.
        /// </summary>
        GameState _currentState = new();

        protected override void OnInitialize()
        {
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<StateStack>(), GameState.Events.GlobalStateChanged, this, ChangeState);
        }

        private void ChangeState(GameState newState)
        {
            _currentState = newState;
        }

        public UIResult BeforeDelivery(UIEvent evt)
        {
            return UIResult.Ignored;
        }

        public UIResult BeforeHandlingBy(IUIAware handler, UIEvent evt)
        {
            // Only view handlers are checked; any other handler always gets Ignored.
            if (handler is IView view)
            {
                // Destroyed views are blocked no matter what the layer settings are.
                if (view.WasDestroyed) return UIResult.NotHandledPreventFurther;

                // The layer is chosen in three steps: MapObjects by default, Dialogs for UI views
                // with a RectTransform, and an explicit IInteractionLayerMember layer overrides
                // both.
                var interactionLayer = InteractionLayer.MapObjects;
                if (view.transform is RectTransform)
                {
                    interactionLayer = InteractionLayer.Dialogs;
                }

                if (handler is IInteractionLayerMember layerMember)
                {
                    interactionLayer = layerMember.InteractionLayer;
                }

                if (!_currentState.LayerEnabled(interactionLayer)) return UIResult.NotHandledPreventFurther;
            }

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
    }
}
