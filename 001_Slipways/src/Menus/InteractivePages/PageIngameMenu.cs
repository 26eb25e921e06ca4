/*
 * Builds the pause menu shown during a run as an option window with a save-status note under the
 * header, and wires gamepad navigation over its buttons. Begin spawns the window from the lazy
 * option and extra-block sequences, then builds the pad group from the window's block list, so the
 * window must exist first. Buttons run navigation, settings, stats, run abandonment or scene
 * changes, plus any extra buttons that global conditions declare. The pad group is discarded on
 * both ways out of the page, BackOut and Complete, and DesiredGameState tells the game what to
 * suspend while the menu is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Paged;
using Slipways.Main.Persistence;
using Slipways.Main.RunResults;
using Slipways.Main.States;
using Slipways.Menus.TechnicalPages;
using UnityEngine;
using Slipways.General.Features;
using Slipways.General.Gamepads;
using static Slipways.General.G;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.UI;

namespace Slipways.Menus.InteractivePages;

[Transient]
public class PageIngameMenu : Page, IStateSource
{
    /// <summary>
    /// Created by SetupGamepad in Begin; both BackOut and Complete discard it, so each exit path
    /// releases the gamepad bindings.
    /// </summary>
    private PadNavGroup _padGroup;
    private HVOptionWindow _window;
    public override void Begin()
    {
        // GenerateOptions and ModifyOptions are lazy iterators, so the condition query and button
        // construction only run when Spawn enumerates them. The extra blocks are materialized
        // right away with ToArray.
        _window =
            HVOptionWindow.Spawn(Services.Get<Meve.Worlds.Views.ViewSystem>(), new HVOptionWindow.Settings
            {
                screenPosition = PagedUI.Prop<Vector2>("menu_position"),
                header = "menus.window.game_paused".LS(),
                modal = null,
                extraBlocks = GenerateExtras().ToArray()
            }, ModifyOptions(GenerateOptions()));

        // Has to come after the window is spawned, because SetupGamepad scans _window's block list
        // for navigable items.
        _padGroup = SetupGamepad();
        
        PagedUI.RegisterView(_window);
    }
    
    public override bool BackOut()
    {
        _padGroup.Discard();
        return true;
    }

    public override object Complete()
    {
        _padGroup.Discard();
        return null;
    }

    /// <summary>
    /// Passes each option through unchanged except for shrinking HeightScale to 0.9, and stays lazy
    /// like its input.
    /// </summary>
    public IEnumerable<ButtonOption> ModifyOptions(IEnumerable<ButtonOption> options)
    {
        foreach (var o in options)
        {
            o.HeightScale = 0.9f;
            yield return o;
        }
    }

    public IEnumerable<ButtonOption> GenerateOptions()
    {
        yield return new ButtonOption
        {
            Label = "menu.option.resume".LS(),
            Callback = () => PagedUI.ResetAndGoBack()
        };

        yield return new ButtonOption
        {
            Label = "menu.option.settings".LS(),
            Callback = () => PagedUI.PushAndGoTo(new PageSettings())
        };

        // The stats and achievements entry is offered only when the build is not flagged as the
        // stable branch.
        if (!FeatureFlags.StableBranch)
        {
            yield return new ButtonOption
            {
                Label = "menu.option.stats_and_achievements".LS(),
                Callback = OpenStatWindow
            };
        }


        // Each global condition supporting "ingame_menu_options" exposes a method of that name
        // returning a list. Only dictionary entries become buttons through ButtonOption.From;
        // entries of any other type are silently dropped by OfType.
        var fromConds = World.Only<Main.Empires.Conds.GlobalConditions>()
            .Supporting("ingame_menu_options")
            .ToList()
            .SelectMany(
                cond =>
                    {
                        var m = cond.GetMethod<Func<System.Collections.IList>>("ingame_menu_options");
                        return m()
                        .OfType<IDictionary<object, object>>()
                        .Select(ButtonOption.From);
                        }
            );
        foreach (var cfOption in fromConds)
        {
            var originalCallback = cfOption.Callback;
            // Wraps the condition's callback so it runs through Scripting.RunGuarded, and the
            // finally block returns to the game whether or not the callback throws.
            cfOption.Callback = () =>
            {
                try
                {
                    Scripting.RunGuarded(originalCallback);
                }
                finally
                {
                    PagedUI.ResetAndGoBack();
                }
            };
            yield return cfOption;
        }

        // Abandoning is hidden when the game mode is "sandbox". Any other mode gets the button,
        // behind a confirmation prompt.
        if (World.Only<Toplevel.Governing.IGameGovernor>().GameConfig.GameMode != "sandbox")
        {
            yield return new ButtonOption
            {
                Label = "menu.option.abandon_run".LS(),
                Callback = () => World.Only<Main.Empires.WinLose.WinningLosing>().AbandonRun(),
                RequiresConfirmation = new ButtonOption.ConfirmationInfo
                {
                    ConfirmationText = "menu.option.abandon_run.confirm".LS(),
                    Reference = "abandon",
                    ScrollerWidth = 312
                }
            };
        }

        yield return new ButtonOption
        {
            Label = "menu.option.exit_to_main".LS(),
            Callback = () => Loading.LoadingScene.Load("PreparationScene")
        };
        yield return new ButtonOption
        {
            Label = "menu.options.quit_to_desktop".LS(),
            Callback = General.Platforms.PlatformDependent.QuitApplication
        };
    }

    /// <summary>
    /// Yields a zero-height spacer, then one centered text block: the saved notice, plus a second
    /// line when an AutoSaver exists and reports a last save time.
    /// </summary>
    public IEnumerable<IUIBlock> GenerateExtras()
    {
        yield return Block.Space(0f);
        string saveMessage = "menus.progress_saved".LS();
        var savedOn = World.Any<AutoSaver>()?.LastSavedOn;
        if (savedOn is { } sv)
        {
            string whenSaved;
            // Worked example: a save 2.7 minutes ago is floored to 2 for the "menus.last_saved"
            // text, while 0.4 minutes falls under 1 and shows the "now" text instead.
            var passedMinutes = (float)(DateTime.Now - sv).TotalMinutes;
            whenSaved = passedMinutes < 1f
                ? "menus.last_saved.now".LS()
                : "menus.last_saved".LS(Mathf.FloorToInt(passedMinutes));

            saveMessage += "\n" + whenSaved;
        }

        yield return
            Block.Text(saveMessage, style: TextStyle.TooltipLightComment,
                align: TMPro.TextAlignmentOptions.Center);
    }

    /// <summary>
    /// While this page is active, all actions are disabled and everything is tucked away.
    /// </summary>
    public Main.States.GameStateOverrides DesiredGameState()

    {
        return Main.States.GameStateOverrides.Make(30).DisableAllActions().TuckAll();
    }

    private void OpenStatWindow()
    {
        var cfg = World.Only<Toplevel.Governing.IGameGovernor>().GameConfig;
        // A custom game mode, when set, takes precedence over the base game mode for the stats
        // window.
        var gm = cfg.CustomGameMode ?? cfg.GameMode;
        
        HVFullscreenTabbedWindow.Spawn(Services.Get<Meve.Worlds.Views.ViewSystem>(),
        StatsAchievementsWindow.WindowSpec(World, gm, ingame: true));
    }

    private PadNavGroup SetupGamepad()
    {
        // Registers the window's initial buttons under "main". Cancel or Start closes the menu the
        // same way the resume option does.
        return PadNavGroup.Setup(this, png =>
        {
            png.ScanItemsFrom(_window.BlockList.initialContainer, "main");
            png.Button(PadBtn.Cancel, PadBtn.Start).Hint("close", HintPriority.Cancel)
                .Do(() => PagedUI.ResetAndGoBack());
        });
    }

}
