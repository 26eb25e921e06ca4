/*
 * Scene root for the planet scene whose UI combines dragging, a raycast event source in the
 * default UI context, and key handling registered by the PNG recording service.
 */
using Meve.BuiltinServices;
using Meve.Worlds.Scenes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.UI.Sources;

namespace Slipways.Debugging
{
    public class PlanetScene : SimpleSceneRoot
    {
        protected override UISystem SetupUI()
        {
            UISystem ui = new UISystem();
            ui.AddElement(new Dragging());
            ui.AddElement(new RaycastHandlerSource(UIContext.Default, -1));

            Services.Get<PNGRecordingService>().RegisterKeyHandler(ui);
            
            return ui;
        }
    }
}
