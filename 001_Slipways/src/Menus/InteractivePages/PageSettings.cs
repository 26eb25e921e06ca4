/*
 * Shows the settings window centered on screen; once that window is discarded, the paged UI resets
 * and goes back, so closing the window also leaves this page.
 */
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Paged;
using Slipways.General.UserConfiguration.Blocks;
using Slipways.Main.Persistence;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Menus.InteractivePages;
[Transient]
public class PageSettings : Page
{
    public override void Begin()
    {
        var settings = VSettingsWindow.Spawn(World, new HVDialogWindow.Settings
        {
            anchor = new Vector2(.5f, .5f)
        });
        settings.ListenTo(Meve.Worlds.Views.View.Events.AfterViewDiscarded, () => PagedUI.ResetAndGoBack(), this);
        
        PagedUI.RegisterView(settings);
    }

    public override bool BackOut() => true;
}
