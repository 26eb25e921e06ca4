/*
 * A view for a prefab button that claims pointer hover from the UI event system and picks a hover
 * cursor from the button's interactable state.
 */
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Cursors;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI
{
    public class VComponentButton : View<Model>, IHoverableView, IUIAware, ICursorOnHover
    {
        public MouseCursor cursor = MouseCursor.PointyHand;
        public Button button;

        public UIResult Handle(UIEvent evt)
        {
            switch (evt)
            {
                case UIEPointTo: return UIResult.Handled;
                default: return UIResult.Ignored;
            }
        }

        /// <summary>
        /// Disabled buttons show the default arrow whatever cursor is configured.
        /// </summary>
        public MouseCursor Cursor => !button.IsInteractable() ? MouseCursor.DefaultArrow : cursor;
    }
}
