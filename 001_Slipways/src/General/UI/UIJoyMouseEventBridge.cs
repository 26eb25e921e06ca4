/*
 * Forwards each Unity Event passed to InjectSyntheticEvent straight to the parent UISystem's
 * HandleEvent, unchanged.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;

namespace Slipways.General.UI
{
    [SpawnsView(typeof(VJoyMouseEventBridge))]
    [Transient]
    public class UIJoyMouseEventBridge : Element<UISystem>
    {
        public void InjectSyntheticEvent(UnityEngine.Event e) => ParentModel.HandleEvent(e);
    }
}
