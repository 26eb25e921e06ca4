/*
 * Runs the end-of-game dialog. Mounting defers Setup to the end of the frame. Setup builds two
 * block lists, the button row and a foldable info panel, and routes both to PerformAction. It also
 * spawns the animated score display, an optional mission banner, a footer and a canvas mask,
 * switches the music and slides the panel in. Actions are plain strings: proceed exits, undo
 * reverts the last move and fades the music back, screenshot hides the UI and captures the screen,
 * and toggle_fold rebuilds the info panel. Node tags switch to the "endgame" setting during Setup
 * and back to "ingame" on discard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio.Highlights;
using Slipways.General.Betatesting;
using Slipways.General.Canvases;
using Slipways.General.Features;
using Slipways.General.GameData;
using Slipways.General.Gamepads;
using Slipways.General.Integrations;
using Slipways.General.Localizations;
using Slipways.General.Platforms;
using Slipways.General.Timing;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Commands;
using Slipways.Main.Empires.Messages;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Gamelogs;
using Slipways.Main.Gamelogs.Views;
using Slipways.Main.RunResults.RunViewing;
using Slipways.Main.Stats;
using Slipways.Main.Technologies;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Lenses;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Toplevel.Preps.Views;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Endgame;

[UsesPrefab("End/VGameEnd")]
public class VGameEnd : View<GameEnd>
{
    public RectTransform mainTransform;
    public RectTransform infoContainer;
    public RectTransform uiContainer;

    public CanvasGroup uiGroup;

    private HVBlockList _blockList;
    private HVBlockList _infoBlockList;
    /// <summary>
    /// Read only by GenerateInfo, so a change shows up only when ToggleFold rebuilds the info list.
    /// </summary>
    private bool _infoFolded;
    /// <summary>
    /// Saved when the end music starts, so undo can fade back to the game music it replaced.
    /// </summary>
    private IngameMusic.MusicBookmark _musicBookmark;

    public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

    protected override void OnMount()
    {
        StartCoroutine(CoSetup());
    }

    private System.Collections.IEnumerator CoSetup()
    {
        // Setup runs only after this frame ends, so the block lists and the music bookmark stay
        // unset until then.
        yield return new WaitForEndOfFrame();
        Setup();
    }

    private void Setup()
    {
        _blockList = HVBlockList.Spawn(this, uiContainer, GenerateUI());
        // Both lists dispatch into PerformAction, so a button's action string decides what
        // happens, whichever list it sits in.
        _blockList.ListenToActivations(PerformAction, this);

        _infoBlockList = HVBlockList.Spawn(this, infoContainer, GenerateInfo());
        _infoBlockList.ListenToActivations(PerformAction, this);

        bool showBanner = Target.Result.ShownElements.Contains("end_banner");
        // Spawned whatever the result is; it removes its own star area when the scoring summary is
        // hidden.
        ViewSystem.SpawnView<StarDisplay.VAnimatedScoreDisplay>(Target);
        if (showBanner)
        {
            ViewSystem.SpawnView<VMissionEndBanner>(Target);
        }

        var footer = HVShadowHeaderFooter.Spawn(ViewSystem, new HVShadowHeaderFooter.Settings
        {
            Prefab = "UI/HVShadowFooter",
            Height = 300f,
        });
        ListenTo(View.Events.AfterViewDiscarded, () => footer.Discard(), footer);

        TransitionMusicIn();
        AnimateIn();

        World.Any<ViewModes>()?.SwitchToStandard();
        // Switched back to "ingame" in OnDiscard.
        HackNodeTagZoomAdapters("endgame");

        // The left padding is 172 units, or 202 when the mission banner is also shown.
        var canvasMask = HVCanvasMask.Spawn(ViewSystem, new HVCanvasMask.Settings
        {
            layer = CanvasLayer.Labels,
            padding = new Vector4(172f + (showBanner ? 30f : 0f), 0f, 0f, 0f),
        });
        ListenTo(View.Events.AfterViewDiscarded, () => canvasMask.Discard(), this);

        SetupGamepad();
    }

    protected override Pollable OnDiscard()
    {
        HackNodeTagZoomAdapters("ingame");
        return null;
    }

    private IEnumerable<IUIBlock> GenerateUI()
    {
        var issuer = World.Only<CommandIssuer>();
        var gameConfig = World.Only<Toplevel.Governing.IGameGovernor>().GameConfig;

        var undo = issuer.IsUndoAllowed();
        var mainButtons = BButtonPanel.Make();
        if (Target.Result.IsShown("undo", gameConfig))
        {
            // When undo is not allowed, the button is still shown but disabled.
            var desc = undo
                ? Localization.L("menus.undo.last_action", null, issuer.UndoCheckpoint.UndoDescription)
                : undo.ToString();
            mainButtons.Button("undo", 50, iconSpec: "icon_undo", tooltip: desc, enabled: undo);
        }
        if (Target.Result.IsShown("screenshot", gameConfig))
        {
            mainButtons.Button("screenshot", 50, iconSpec: "icon_screenshot",
                tooltip: Localization.L("menus.game_end.screenshot", "Make a screenshot"));
        }
        // Always present, whatever elements the result hides.
        mainButtons.Button("proceed", 150, label: Localization.L("button.done", "Done"));
        yield return mainButtons;
        if (FeatureFlags.Beta)
        {
            // The negative space pulls the embedded buttons up against the button row.
            yield return Block.Space(-5f);
            yield return new BEmbeddedWishlist(new HVEngagementButtons.Settings
            {
                includedButtons = ["steam"],
                showBackground = true,
                scale = 0.8f,
            });
        }
    }

    private IEnumerable<IUIBlock> GenerateInfo()
    {
        var config = World.Only<Toplevel.Governing.IGameGovernor>().GameConfig;

        // The fold button is only offered when at least one of the foldable sections exists.
        bool anyShown =
        (
            new[]
            {
                "picks",
                "run_record",
                "breakdown",
            }
        ).Any(e => Target.Result.IsShown(e, config));

        if (anyShown)
        {
            yield return new BGenericButton
            {
                Action = "toggle_fold",
                Size = new Vector2(100f, 14f),
                Icon = _infoFolded ? "icon_up" : "icon_down",
                IconSize = new Vector2(16f, 16f),
                IconOffset = Vector2.down * 4f,
                Prefab = "BlkHVSquareButton",
            };
        }

        // When folded, the panel shows only the fold button, whose icon then points up.
        if (_infoFolded)
        {
            yield break;
        }

        if (Target.Result.IsShown("picks", config))
        {
            // Spacing of -38 overlaps the badges. The row holds council members, then activated
            // perks, then techs, and Block.End closes it.
            yield return new BHorizontal(
                "padding", new Vector4(0f, 0f, -11f, 0f),
                "spacing", -38);
            foreach (var m in World.Only<Council>().Members)
            {
                yield return new BRaceBadge(m,
                    "size", 0.9f,
                    "iconScale", 1.13f);
            }
            foreach (var p in World.All<PerkActivation>())
            {
                yield return new BPerkBadge(p.Perk,
                    "size", 0.9f);
            }

            var techSystem = World.Only<TechSystem>();
            // Techs come from the game log in logged order, one badge per LogTechInvented entry.
            var techChoices = World.Only<GameLog>().Entries
                .Where(e => e.EntryType == "LogTechInvented")
                .Select(e => e.Data<string>("tech"))
                .Select(tid => techSystem.Tech(StackedDataDriven<TechKind>.All[tid]));
            foreach (var tech in techChoices)
            {
                // Upgrades get smaller badges, 0.8 with a reduced icon, against 0.9 for base
                // techs.
                if (tech.IsUpgrade)
                {
                    yield return new BKnownTechBadge(tech,
                        "size", 0.8f,
                        "iconScale", 0.9f);
                }
                else
                {
                    yield return new BKnownTechBadge(tech,
                        "size", 0.9f);
                }
            }

            yield return Block.End();
        }
        if (Target.Result.IsShown("run_record", config))
        {
            var gameLog = World.Only<GameLog>();

            // A new timeline is added to the World each time this section is generated, including
            // every rebuild from ToggleFold.
            var timeline = World.Add(new UIMGameLogTimeline(gameLog));
            foreach (var block in HVRunView.GenerateRunBadges(timeline, totalSpace: 1000))
            {
                yield return block;
            }
        }
        if (Target.Result.IsShown("breakdown", config))
        {
            // A fixed 520-unit container, closed by the Block.End below.
            yield return new BGenericContainer(
                "width", 520,
                "lockWidth", true);
            // Only the first statistics source is used; First throws if there is none.
            var blocks = World.Only<Statistics>().Sources.First().GetStatBlocks(World);
            foreach (var b in FilterBreakdown(blocks))
            {
                yield return b;
            }
            yield return Block.End();
        }
    }

    private void TransitionMusicIn()
    {
        // The bookmark from either branch is what TransitionMusicOut later fades back to.
        if (!Target.Result.Defeat)
        {
            _musicBookmark = World.Only<IngameMusic>().TransitionToLevel(1, "MusicWin",
                true, false,
                true);
        }
        else
        {
            _musicBookmark = World.Only<IngameMusic>().TransitionToLevel(1, "MusicLost",
                true, false,
                true);
        }
    }

    private void TransitionMusicOut()
    {
        World.Only<IngameMusic>().QuickfadeBackToBookmark(_musicBookmark, 4f);
    }

    public void PerformAction(object actionObj)
    {
        // Non-string payloads and unknown action strings fall through with no effect.
        if (actionObj is not string action)
        {
            return;
        }
        switch (action)
        {
            case "proceed":
                Target.Exit();
                break;
            case "undo":
                // Undo also fades back to the music saved when the dialog opened, over 4 s.
                Target.UndoLastMove();
                TransitionMusicOut();
                break;
            case "screenshot":
                CoroutineHost.Run(WriteScreenshot);
                break;
            case "toggle_fold":
                ToggleFold();
                break;
        }
    }

    /// <summary>
    /// Runs as a coroutine through CoroutineHost; the yields spread hiding, capturing and restoring
    /// over separate frames.
    /// </summary>
    private System.Collections.IEnumerable WriteScreenshot()
    {
        HideInterface();
        // One frame passes so the hidden interface is actually drawn before the capture.
        yield return null;

        // Local time to the second. Shots taken within the same second get the same name, and
        // WriteAllBytes replaces the earlier file.
        var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        var screenshotFolder = PlatformDependent.CreateScreenshotsFolder();
        var screenshotFilename = Path.Combine(screenshotFolder, $"slipways-screenshot-{stamp}.jpg");
        // Unity's screen capture needs the frame to have finished rendering.
        yield return new WaitForEndOfFrame();
        var texture = ScreenCapture.CaptureScreenshotAsTexture();
        File.WriteAllBytes(screenshotFilename, texture.EncodeToJPG(100));
        // The texture is only needed for the JPEG bytes, so it is destroyed right after encoding.
        Destroy(texture);
        yield return null;
        ShowInterface();

        World.Only<Messaging>().ShowBanner(new Messaging.Banner
        {
            MainText = Localization.LS(
                "menus.screenshot.saved",
                "<size=80%>Screenshot saved to your 'Pictures' folder."
            ),
            Sound = null,
        });
        // The file goes to the store integration 0.1 s later, after the banner has been shown.
        if (FeatureFlags.SteamIntegration)
        {
            Delayed.After(0.1f, () =>
                Services.Get<IStoreIntegration>().AddScreenshot(screenshotFilename)
            );
        }
    }


    public void HideInterface()
    {
        Trigger(Main.States.GameState.Events.TooltipsDismissed, Target);
        // Collapsing the button container and rebuilding at once lets the panel reflow in this
        // frame, not only on the next layout pass.
        uiContainer.GetComponent<LayoutElement>().preferredHeight = 0f;
        LayoutRebuilder.ForceRebuildLayoutImmediate(mainTransform);

        uiGroup.alpha = 0f;
    }

    public void ShowInterface()
    {
        // A value of -1 makes the LayoutElement ignore its preferred height again, restoring the
        // natural size.
        uiContainer.GetComponent<LayoutElement>().preferredHeight = -1f;
        LayoutRebuilder.ForceRebuildLayoutImmediate(mainTransform);

        uiGroup.alpha = 1f;
    }

    public void ToggleFold()
    {
        _infoFolded = !_infoFolded;
        // The old list and its activation listener are discarded, so the listener must be attached
        // again to the new list.
        _infoBlockList?.Discard();

        _infoBlockList = HVBlockList.Spawn(this, infoContainer, GenerateInfo());
        _infoBlockList.ListenToActivations(PerformAction, this);
    }

    /// <summary>
    /// Nodes without a VNodeTag view are skipped.
    /// </summary>
    private void HackNodeTagZoomAdapters(string setting)
    {
        foreach (var planet in World.All<INode>())
        {
            planet.View<VNodeTag>()?.ChangeSetting(setting);
        }
    }

    private void AnimateIn()
    {
        var transformat = mainTransform.anchoredPosition;
        // Starts 400 units below the anchor origin, an absolute position rather than an offset. It
        // overshoots slightly on the way back to the saved position.
        mainTransform.anchoredPosition = Vector2.down * 400f;
        mainTransform.DoAnchoredMove(transformat, duration: 0.3f).SetEase(Tweening.OutOvershoot(0.05f));
    }

    /// <summary>
    /// Adapts the shared statistics blocks to the end screen.
    /// </summary>
    private IEnumerable<IUIBlock> FilterBreakdown(IEnumerable<IUIBlock> blocks)
    {
        foreach (var block in blocks)
        {
            if (block is BBigScore)
            {
                continue;
            }
            if (block is BSpace)
            {
                continue;
            }
            if (block is BDumb dumb && dumb.Prefab.Contains("EndCap"))
            {
                continue;
            }
            // Dividers become a 2-unit gap. Header rows are dropped, as are big-score, space and
            // EndCap blocks.
            if (block is BRowDivider)
            {
                yield return Block.Space(2f);
                continue;
            }
            if (block is BTableRow tableRow)
            {
                if (tableRow.RowStyle == "header")
                {
                    continue;
                }
                if (tableRow.RowStyle == "normal")
                {
                    // SetPrefab changes the row object itself, not a copy.
                    tableRow.SetPrefab("BlkHVTableRowGameEnd");
                }
                yield return tableRow;
                continue;
            }

            yield return block;
        }
    }

    private void SetupGamepad()
    {
        PadNavGroup.Setup(this, png =>
        {
            // Only the button row is scanned, so the info panel's buttons, the fold toggle
            // included, are outside this gamepad group.
            png.ScanItemsFrom(uiContainer, "main", true);
        });
    }
}
