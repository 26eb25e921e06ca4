/*
 * Builds one entry of a run history list from a RunRecord: a summary area with tag badges, star
 * icons, description, seed and result lines, a small strip of info icons, and a foldable detail
 * area holding the run's timeline. Setup fills the summary and info areas once, while the detail
 * area's UIMGameLogTimeline and block list are created on each Expand and discarded after each
 * Fold. An unmodified left mouse-down in Handle and gamepad button 0 both go through Toggle, and
 * the _expanded flag decides which way it goes and whether the pad scan continues into the detail
 * content. Hover events fade a highlight image in and out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Empires.Scores;
using Slipways.Main.Endgame;
using Slipways.Main.Gamelogs.Views;
using Slipways.Main.RunResults.RunViewing.Filtering.Impls;
using Slipways.Main.Scripts;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.Localizations;
using static Slipways.General.UI.BlockLists.Block;
using Slipways.General.UI;

namespace Slipways.Main.RunResults.RunViewing
{
    [UsesPrefab("Stats/HVRunView")]
    public class HVRunView : HeadlessView, IUIAware, IHoverableView, ICursorOnHover, ISupportsPad, IIncludesChildrenInScan
    {
        public class Settings
        {
            public RunRecord Run { get; set; }
        }

        public RectTransform summaryHost;

        public LayoutElement expandoBoxLayout;
        public RectTransform expandoContent;
        public RectTransform infoArea;
        public Image highlightImage;

        /// <summary>
        /// Kept after Setup because Expand, GenerateDetailBlocks and RunDisplayedVersion all read
        /// the run later; Run must be set, since no step checks it for null.
        /// </summary>
        private Settings _settings;

        /// <summary>
        /// These two are non-null only while the detail area is open or still folding;
        /// DiscardDetailContents resets both.
        /// </summary>
        private HVBlockList _expandoList;
        private UIMGameLogTimeline _timeline;
        private bool _expanded;

        /// <summary>
        /// Setup is private, so Spawn is the way to get a view whose summary, info strip, hover
        /// listener and pad logic are in place.
        /// </summary>
        public static HVRunView Spawn(ViewSystem views, RectTransform parent, Settings settings)
        {
            var view = views.SpawnHeadless<HVRunView>(parent);
            view.Setup(settings);
            return view;
        }

        private void Setup(Settings settings)
        {
            _settings = settings;

            // Only the alpha is zeroed, keeping the color, so the hover fade goes from transparent
            // to full and back.
            highlightImage.color = highlightImage.color.WithAlpha(0f);

            HVBlockList.Spawn(this, summaryHost, GenerateSummaryBlocks(_settings.Run));
            HVBlockList.Spawn(this, infoArea, GenerateInfoArea(_settings.Run));

            this.ListenTo<bool>(Hovering.Events.HoverChanged, WhenHovered);

            SetupGamepad();
        }

        /// <summary>
        /// Each icon has its own independent condition, so the row holds zero to three icons; End
        /// is always yielded, so the row is still closed when none apply.
        /// </summary>
        private IEnumerable<IUIBlock> GenerateInfoArea(RunRecord run)
        {
            yield return new BHorizontal("padding", Vector4.zero, "spacing", 0f);

            if (run.knownSeed)
            {
                yield return new BIcon("icon_eye", "referenceIconSize", 32f, "tooltip", Tooltip.With(Localization.LS("log_event.run_with_known_seed"), dir: Tooltip.Direction.Up, style: TextStyle.TooltipLight));
            }

            // A null quirk list and an empty one both mean no quirk icon.
            if (run.quirks != null && run.quirks.Count > 0)
            {
                yield return new BIcon("icon_quirk", "referenceIconSize", 32f, "tooltip", Tooltip.With(Localization.LS("log_event.run_with_quirks"), dir: Tooltip.Direction.Up, style: TextStyle.TooltipLight));
            }

            if (run.UsedMods)
            {
                yield return new BIcon("icon_mods", "referenceIconSize", 32f, "tooltip", Tooltip.With(Localization.LS("log_event.run_with_mods"), dir: Tooltip.Direction.Up, style: TextStyle.TooltipLight));
            }

            yield return End();
        }

        /// <summary>
        /// Blocks form a flat stream in which each End closes the most recently opened container;
        /// the braces only group the code. The first row nests the badge row, a spacer that pushes
        /// the stars to the far side, and the star row.
        /// </summary>
        public static IEnumerable<IUIBlock> GenerateSummaryBlocks(RunRecord run)
        {
            yield return Space(-28f);
            yield return new BHorizontal("width", -1f, "padding", new Vector4(0f, 10f, 0f, 10f));
            yield return new BHorizontal("spacing", -20f, "padding", Vector4.zero, "lockWidth", true);
            {
                foreach (var tuple in TagBlocks(run))
                {
                    yield return tuple;
                }

                yield return End();
                yield return BHorizontalSpacer.FullWidth();

                // Stars need all three: a value in stars, a won run and a mode other than sandbox.
                if (run.stars != null && run.WasWon && run.mode != "sandbox")
                {
                    var score = run.stars.Value;
                    yield return new BHorizontal("padding", new Vector4(0f, 7f, 3f, 0f), "spacing", 0f, "lockWidth", true);
                    {
                        foreach (var tuple in ScoreRanks.IconString(score, mode: run.mode == "campaign"? "campaign" : "standard"))
                        {
                            var (image, scale) = tuple;
                            // The Lerp pulls each icon's scale halfway toward 0.95, so a scale of
                            // 0.5 becomes 0.725 (reference size 39.875), and 1.0 becomes 0.975
                            // (reference size 53.625).
                            var targetScale = Mathf.Lerp(scale, 0.95f, 0.5f);
                            yield return new BIcon(image, "width", 32f, "height", 32f, "referenceIconSize", 55f * targetScale);
                        }
                        
                        yield return End();
                    }
                }
            }
            yield return End();

            {
                // Each quirk is appended after a separator token, so seed S with quirks A and B
                // gives "S :separator: A :separator: B".
                var seed = run.seed;
                var quirks = run.quirks ?? Enumerable.Empty<LocalizedString>();
                foreach (var quirk in quirks)
                {
                    seed += " :separator: " + quirk;
                }
                
                yield return Space(-28f);
                
                // Description entries are joined one per line, and a null description falls back
                // to a placeholder.
                var lines = run.runDescription?.Select(s => s.ToString()).JoinToString("\n") ?? "<unknown run>";

                var iconString = run.mode == "campaign" ? ":mission:" : ":star:";
                // The score is tested by winning and mode alone, not by stars, so a won run can
                // show its score even when no star icons are drawn.
                if (run.WasWon && run.mode != "sandbox")
                {
                    var score = $"{run.score}{iconString}";
                    lines += " :separator: " + score;
                }

                yield return Text(lines,
                    style: TextStyle.RunHeader,
                    align: TextAlignmentOptions.Top);

                // Campaign runs get an empty line in place of the seed, so the rows below stay at
                // the same position.
                if (run.mode == "campaign")
                {
                    yield return Text("", style: TextStyle.RunSecondaryInfo);
                }
                else
                {
                    yield return Text(seed, style: TextStyle.RunSecondaryInfo);
                }

                if (run.WasWon)
                {
                    // Each LogScoring entry contributes its "info" value when present and
                    // otherwise its "score_info" value.
                    var results = run.LogsOfType("LogScoring").Select(e => e.Has("info") ? e.Data<LocalizedString>("info").ToString() : e.Data<LocalizedString>("score_info").ToString()).JoinToString(" :separator: ");
                    yield return Text(results, style: TextStyle.RunSecondaryInfo, align: TextAlignmentOptions.Top);
                }
                else
                {
                    yield return Text(run.DefeatReason, style: TextStyle.TooltipWarning, align: TextAlignmentOptions.Top);
                }

                yield return Space(7f);
            }
        }

        /// <summary>
        /// Explicit display tags win; when displayTag is null or empty, the played races are used
        /// instead. Entries of any type not matched by the switch produce no block.
        /// </summary>
        public static IEnumerable<IUIBlock> TagBlocks(RunRecord run)
        {
            var entries = run.displayTag;
            if (entries == null || entries.Length == 0)
            {
                entries = run.PlayedRaces.Cast<object>().ToArray();
            }

            foreach (var entry in entries)
            {
                switch (entry)
                {
                    case Race race:
                        yield return new BRacePickedBadge(race,
                            "size", 0.8f,
                            "iconScale", 0.9f,
                            "plainCursor", true
                        );
                        continue;
                    
                    case PerkKind perk:
                        yield return new BPerkBadge(perk,
                            "size", 0.8f,
                            "iconScale", 0.9f,
                            "plainCursor", true
                        );
                        continue;
                    
                    // A SmallPerkTag is drawn from its Kind at a smaller size and icon scale than
                    // a plain PerkKind.
                    case SmallPerkTag perk:
                        yield return new BPerkBadge(perk.Kind,
                            "size", 0.68f,
                            "iconScale", 0.8f,
                            "plainCursor", true
                        );
                        continue;
                }
            }
        }

        public PadAware PadLogic { get; private set; }
        private void SetupGamepad()
        {
            // The hint text is picked from _expanded at the moment this configuration runs.
            PadLogic = PadAware.Setup(this, pa =>
            {
                pa.Transform(summaryHost);
                pa.SupportsHover();

                pa.Button(0)
                    .Hint(_expanded ? "close" : "open", priority: HintPriority.Action)
                    .Do(Toggle);
            });
        }

        /// <summary>
        /// While folded nothing is yielded, so the pad scan cannot reach the detail badges until
        /// the area is opened.
        /// </summary>
        public IEnumerable<Transform> ContinueFromHereWhenScanningPadAwares()
        {
            if (_expanded)
            {
                yield return expandoContent;
            }
        }

        public void Toggle()
        {
            if (_expanded)
            {
                Fold();
            }
            else
            {
                Expand();
            }
        }

        public void Expand()
        {
            // Repeated calls while open do nothing, so at most one timeline and list exist per
            // view.
            if (_expanded) return;
            _expanded = true;

            // Clears leftovers from a Fold whose height tween had not finished. AnimateHeight
            // kills that tween, and a killed DOTween tween does not fire OnComplete, so its
            // discard would otherwise never run.
            DiscardDetailContents();

            // The timeline has to exist before GenerateDetailBlocks runs, because the badges are
            // built from its Points.
            _timeline = World.Add(new UIMGameLogTimeline(_settings.Run));
            _expandoList = HVBlockList.Spawn(this, expandoContent, GenerateDetailBlocks(_timeline));

            // Runs after spawning, because FindBlock can only find blocks that already exist.
            DoLineExtensions(_expandoList);

            // Forces the layout to be rebuilt now so the preferred height includes the new
            // content; without it, the tween would target a stale height such as 0.
            LayoutRebuilder.ForceRebuildLayoutImmediate(expandoContent);
            var height = LayoutUtility.GetPreferredHeight(expandoContent);
            AnimateHeight(height);

            Trigger(PadStack.Events.RefreshNeeded, this);
            Trigger(HVFullscreenTabbedWindow.Events.GamepadRefreshNeeded, this);
        }

        public void Fold()
        {
            if (!_expanded) return;
            _expanded = false;

            // The content stays in place while the box shrinks and is removed only when the tween
            // completes; the window's gamepad refresh then comes from DiscardDetailContents.
            AnimateHeight(0f).OnComplete(DiscardDetailContents);

            Trigger(PadStack.Events.RefreshNeeded, this);
        }

        private void WhenHovered(bool hovered)
        {
            AnimateHighlight(hovered);
        }

        private Tween AnimateHighlight(bool lit)
        {
            const float fadeTime = 0.1f;
            // The hash-based id ties the tween to this view, so each row kills only its own
            // highlight fade and a quick hover change restarts from the current alpha.
            var id = $"{GetHashCode()}/highlight";
            DOTween.Kill(id);
            return highlightImage.DoAlpha(lit ? 1f : 0f, fadeTime).SetId(id);
        }

        private Tween AnimateHeight(float targetHeight)
        {
            // Killing by this cancels a running height tween. Starting the new tween from the
            // current preferredHeight lets a reversal mid-animation continue smoothly.
            DOTween.Kill(this);
            return DOTween.To(() => expandoBoxLayout.preferredHeight, SetHeight, targetHeight, 0.2f)
                .SetEase(Ease.OutCirc).SetId(this);
        }

        private void DiscardDetailContents()
        {
            _timeline?.Discard();
            _expandoList?.Discard();
            _timeline = null;
            _expandoList = null;

            Trigger(HVFullscreenTabbedWindow.Events.GamepadRefreshNeeded, this);
        }

        private void SetHeight(float height)
        {
            // Setting minHeight as well keeps the layout from giving the box less than the
            // animated height.
            expandoBoxLayout.preferredHeight = expandoBoxLayout.minHeight = height;
        }

        private void DoLineExtensions(HVBlockList list)
        {
            List<BlkTimelineLine> lines = new List<BlkTimelineLine>();

            // Rows are named line0, line1 and so on by GenerateRunBadges, so the search stops at
            // the first missing index.
            int lineIndex = 0;
            while (true)
            {
                var line = list.FindBlock<BlkTimelineLine>($"line{lineIndex}", true);
                if (line == null) break;
                lines.Add(line);
                lineIndex += 1;
            }

            // Neighbouring rows are joined but the outer ends are not. With three rows, row 0
            // extends right, row 1 both ways and row 2 left; a single row is left unchanged.
            for (var i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                if (i > 0) line.ExtendLeft(4f);
                if (i < lines.Count - 1) line.ExtendRight(4f);
            }
        }

        private IEnumerable<IUIBlock> GenerateDetailBlocks(UIMGameLogTimeline timeline)
        {
            yield return Space(8f);

            yield return new BText(Localization.LS("ui.run_timeline.header"), style: TextStyle.RunDetailHeader);
            // The -4 spacing counters the gap between elements.
            yield return Space(-4f); //The spacing between the elements is a bit big
            
            foreach (var block in GenerateRunBadges(timeline))
            {
                yield return block;
            }

            yield return Space(-8f);
        
            // The stored UTC completion time is shown as a local date, with the version appended
            // only when one is returned.
            string dateInfo = _settings.Run.completedOnUTC.ToLocalTime().ToString("yyyy-MM-dd");
            var version = RunDisplayedVersion();
            if (version != null)
            {
                dateInfo += ", " + version;
            }
            yield return Text(Localization.LS("ui.run_completed.desc", null, dateInfo), style: TextStyle.TooltipLightComment, align: TextAlignmentOptions.Top);
        }

        /// <summary>
        /// Places badges greedily, starting a new row whenever the next point would exceed
        /// totalSpace. With the default 650 and widths 300, 300 and 100, the first two fill 600,
        /// and 700 &gt; 650 moves the third to a new row.
        /// </summary>
        public static IEnumerable<IUIBlock> GenerateRunBadges(UIMGameLogTimeline timeline, float totalSpace = 650f)
        {
            var pointSpacing = 0f;
            float spaceTakenInLine = 0f;
            int lineIndex = 0;

            yield return new BGenericContainer("spacing", 0f, "alignment", TextAnchor.MiddleLeft, "width", totalSpace);

            // Each call uses lineIndex and then increments it, which produces the line0, line1
            // references that DoLineExtensions looks for. The lambda captures pointSpacing.
            Func<IUIBlock> newLine = () => new BHorizontal("spacing", pointSpacing, "padding", new Vector4(3f, 0f, 3f, 0f), "alignment", TextAnchor.MiddleLeft, "lockWidth", true, "reference", "line" + (lineIndex++), "prefab", "BlkTimelineLine");
            yield return newLine();

            //Check which badges can fit next to the last in a row
            //If they can't we make a newline
            foreach (var point in timeline.Points)
            {
                // Width is checked before the hidden test, so a hidden point can still start a new
                // row although it adds no width. A point wider than totalSpace closes the current
                // row even when that row is empty.
                if (spaceTakenInLine + point.ItemWidth > totalSpace)
                {
                    yield return End();
                    yield return Space(-10f); // remove the green glow
                    yield return newLine();
                    spaceTakenInLine = 0f;
                }
                if (!point.IsHidden)
                {
                    yield return new BTimelinePoint(point);
                    // Spacing is counted only between points, never before the first one in a row.
                    if (spaceTakenInLine != 0)
                    {
                        spaceTakenInLine += pointSpacing;
                    }
                    spaceTakenInLine += point.ItemWidth;
                }
            }

            yield return End(); // horizontal
            yield return End(); // generic container
        }

        public string RunDisplayedVersion()
        {
            // Runs without a recorded scriptVersion are shown under "v11".
            return ScriptVersions.DisplayName(_settings.Run.scriptVersion ?? "v11");
        }

        public UIResult Handle(UIEvent evt)
        {
            // Only a left mouse-down without modifier keys toggles the detail area; every other
            // event is returned as ignored.
            if (evt is UIEMouseDown {IsLeft: true, WithoutModifiers: true})
            {
                Toggle();
                return UIResult.Handled;
            }

            return UIResult.Ignored;
        }

        public MouseCursor Cursor => MouseCursor.PointyHand;
    }
}
