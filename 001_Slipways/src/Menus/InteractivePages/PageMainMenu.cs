/*
 * Builds the main menu page: a chrome-less, centered option window over the "main" background,
 * with link buttons at the bottom, the logo and version decorations, and gamepad navigation.
 * GenerateRawOptions yields the raw button list, which includes null entries. MakeOptionsNice then
 * fills in shared defaults for label colour, prefab, animation and sounds, leaving explicitly set
 * values alone. The mod list admin opens automatically when mod loading errors were captured.
 * Breadcrumbs let the menu be skipped: anything not starting with "seed:" jumps directly to game
 * mode selection.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Utilities;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Audio;
using Slipways.General.Betatesting;
using Slipways.General.Gamepads;
using static Slipways.General.G;
using Slipways.General.Localizations;
using Slipways.General.Modding.Mods;
using Slipways.General.Modding.Views;
using Slipways.General.UI;
using Slipways.General.UserConfiguration.Blocks;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Paged;
using Slipways.Main.Persistence;
using Slipways.Main.Tutorials.HowTo;
using Slipways.Menus.TechnicalPages;
using UnityEngine;
using IModel = Meve.Worlds.Models.IModel;

namespace Slipways.Menus.InteractivePages;

[Transient]
public class PageMainMenu: Page
{
    private HVOptionWindow _window;
    public override void Begin()
    {
        var options = MakeOptionsNice(GenerateRawOptions());
        _window = HVOptionWindow.Spawn(Services.Get<Meve.Worlds.Views.ViewSystem>(), new HVOptionWindow.Settings
        {
            screenPosition = PagedUI.Prop<Vector2>("menu_position"),
            header = "menu.header.main_menu".LS(),
            windowStyle = BWindow.NoChrome,
            alignment = TextAnchor.MiddleCenter
        }, options);

        // Both calls go to the single PrepViews in the world: the first switches the backdrop, the
        // second shows the four listed link buttons anchored at the bottom center of the screen.
        World.Only<Toplevel.Preps.PrepViews>().ChangeBackground("main");
        World.Only<Toplevel.Preps.PrepViews>().ShowEngagementButtons(new HVEngagementButtons.Settings
        {
            includedButtons = new List<string>{"discord", "twitter", "reddit", "mailing"},
            standalonePosition = new UIPositioning
            {
                Anchor = new Vector2(0.5f, 0.027777778f),
                Pivot = new Vector2(0.5f, 0f)
            }
        });
        
        
        PagedUI.Register(_window);
        PagedUI.Decoration("logo").Show();
        PagedUI.Decoration("version").Show();

        // When mods failed to load, the mod list admin opens at once, so the errors are visible
        // without clicking the mods button.
        if (World.Only<ModList>().WereLoadingErrorsCaptured())
        {
            VModListAdmin.Create(World);
        }
        
        // Unlike the ingame menu, the pad group is not kept in a field; it discards itself when
        // this page deactivates.
        SetupGamepad();

    }

    public override bool BackOut() => true;
    public override float Delay() => 0;

    /// <summary>
    /// Null entries pass through untouched. Every other option gets an animated button, the
    /// transparent main-menu prefab if none was set, and hover/scenario-select sounds if none were
    /// set.
    /// </summary>
    public System.Collections.Generic.IEnumerable<ButtonOption> MakeOptionsNice(IEnumerable<ButtonOption> options) =>
        options.Select(o =>
        {
            if (o == null) return o;
            // This check runs before the default prefab is assigned, so an option with no prefab
            // still gets the highlight colour. Only an explicit text-only prefab keeps its plain
            // label.
            if (o.Prefab != "BlkHVTextOnlyButton")
            {
                o.Label = o.Label.WithColor(UIColors.TextHighlight);
            }

            o.AnimButton = true;
            o.Prefab ??= "BlkHVMainMenuTransparentButton";
            o.Sounds = o.Sounds ?? (SoundCue.ButtonHover, SoundCue.ScenarioSelect);
            return o;
        });

    public System.Collections.Generic.IEnumerable<ButtonOption> GenerateRawOptions()
    {
        yield return new ButtonOption
        {
            Label = "menu.option.new_game".LS(),
            Callback = () =>
            {
                // Holding left shift at the moment of the click sets ForcedSeed to true; clicking
                // without shift resets it to false.
                General.Features.FeatureFlags.ForcedSeed = Input.GetKey(KeyCode.LeftShift);

                // Public builds first ask about the player's first game. Other builds go straight
                // to game mode selection.
                if (General.Features.FeatureFlags.PublicBuild)
                    this.PagedUI.PushAndGoTo(new PageScriptedInteraction("PageAskAboutFirstGame()"));
                else
                    this.PagedUI.PushAndGoTo(new PageScriptedInteraction("PageSelectGameMode()"));
            }
        };
        var sl = World.Only<SavingLoading>();
        // The continue option appears only when a last played save exists. Its comment line shows
        // the localized mode name and the save's description, e.g. "<mode>: <description>".
        var autosave = sl.GetLastPlayedSave();
        if (autosave != null)
        {
            
            var continuePls = "menu.options.continue".L();
            yield return new ButtonOption
            {
                Label = continuePls,
                Comment = ("mode." + autosave.GameMode).LS() + ": " + autosave.LDescription,
                Callback = () =>
                {
                    sl.LoadFrom(autosave.SavePath);
                }
            };

        }
        yield return new ButtonOption
        {
            Label = "menu.option.learn_to_play".LS(),
            Callback = () =>
            {
                World.Add(new Main.Tutorials.HowTo.UIMHowToPlay());
            }
        };
        yield return new ButtonOption
        {
            Label = "menu.option.settings".LS(),
            Callback = () => PagedUI.PushAndGoTo(new PageSettings())
        };
        yield return new ButtonOption
        {
            Label = "menu.options.quit_to_desktop".LS(),
            Callback = General.Platforms.PlatformDependent.QuitApplication
        };
        // Null entries are yielded as-is between option groups and survive MakeOptionsNice
        // unchanged.
        yield return null;
        yield return new ButtonOption
        {
            Label = "menus.button.mods".LS(),
            Callback = () => VModListAdmin.Create(World),
            Prefab = "BlkHVSmallAccordionButtonWithIcon",
            Icon = "icon_mods",
            NaturalSize = true
        };

        yield return null;
        yield return null;
        yield return new ButtonOption
        {
            Label = "menus.button.who_made".LS(),
            Callback = () => PagedUI.PushAndGoTo("PageCredits()"),
            Prefab = "BlkHVTextOnlyButton",
            Sounds = (SoundCue.ButtonHover, SoundCue.ButtonClick)
        };
    }

    /// <summary>
    /// A breadcrumb starting with "seed:" is consumed here and the menu stays. Any other breadcrumb
    /// pushes game mode selection and returns SkipPage.
    /// </summary>
    public override BreadcrumbResult FeedBreadcrumb(string breadcrumb)
    {
        if (breadcrumb.StartsWith("seed:"))
        {
            return BreadcrumbResult.Consume;
        }
        
        PagedUI.PushAndGoTo(new PageScriptedInteraction("PageSelectGameMode()"));
        return BreadcrumbResult.SkipPage;
    }

    private void SetupGamepad()
    {
        PadNavGroup.Setup(this, png =>
        {
            png.DiscardWhenPageDeactivates(this);
            png.ScanItemsFrom(_window.BlockList.initialContainer, "main");
        });
    }
}
