/*
 * Model behind a popup that offers to continue a saved game or start a new one for a game mode.
 * StartOrAsk is the entry point: with no saves in the mode's folder it runs the start callback at
 * once, otherwise it adds this model, which spawns VLoadOrStartPopup. Saves are fetched on
 * creation and again after each delete, sorted by LastModified ascending, so the newest comes
 * last.
 */
using Meve.Worlds;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using static Slipways.General.G;
using Slipways.Main.Persistence;
using Slipways.Main.States.Interactions;

namespace Slipways.Toplevel.Preps.Views.Saves;

[Transient]
[SpawnsView(typeof(VLoadOrStartPopup))]
public class UIMLoadOrStartPopup : Model
{
    public ILoadStartGameMode Mode { get; private set; }
    private List<SaveInfo> _saves;
    public IReadOnlyList<SaveInfo> Saves => _saves;

    public UIMLoadOrStartPopup(ILoadStartGameMode mode)
    {
        Mode = mode;
    }
    
    protected override void OnCreate()
    {
        _saves = GrabSaves().OrderBy(_ => _.LastModified).ToList();
    }

    private IEnumerable<SaveInfo> GrabSaves()
    {
        return World.Only<SavingLoading>().GetSavesForMode(Mode.SaveFolder);
    }

    public static void StartOrAsk(World world, ILoadStartGameMode mode)
    {
        var any = world.Only<SavingLoading>()
            .GetSavesForMode(mode.SaveFolder).Any();
        if (!any)
        {
            Scripting.RunGuarded(() => mode.StartGameCallback());
            return;
        }
        var model = new UIMLoadOrStartPopup(mode);
        world.Add(model);
    }

    public void LoadGame(SaveInfo save)
    {
        World.Only<SavingLoading>().LoadFrom(save.SavePath);
    }

    public void StartNewGame()
    {
        // Once Discard has run the model is no longer Existing, so a second call cannot start the
        // game twice.
        if (ModelState != ModelState.Existing)
        {
            return;
        }
        Discard();
        Scripting.RunGuarded(() => Mode.StartGameCallback());
    }

    public void DeleteGame(SaveInfo save)
    {
        World.Only<SavingLoading>().Delete(save);
        _saves = GrabSaves().OrderBy(_ => _.LastModified).ToList();
        // Deleting the last save closes the popup instead of showing an empty list; otherwise
        // TriggerChange lets the view rebuild.
        if (_saves.Count == 0)
        {
            Discard();
            return;
        }
        TriggerChange();
    }
}
