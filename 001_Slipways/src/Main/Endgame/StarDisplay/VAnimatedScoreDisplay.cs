/*
 * Counts the final score up on screen under a header built from the game result. On mount it
 * builds a one-block list whose header block is rewritten on every update of a DOTween tween. That
 * tween runs a 0-to-1 fraction over a time derived from the total score. Each update also raises
 * ScoreDisplayChanged with the current score and fractional rank. When the result hides the
 * scoring summary, the star anchor is destroyed and no counting happens.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Async;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using static Slipways.General.G;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Scores;
using Slipways.Main.States.Interactions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Endgame.StarDisplay;

[UsesPrefab("End/VAnimatedScoreDisplay")]
public class VAnimatedScoreDisplay : View<GameEnd>, ITooltipped, IUIAware, IHoverableView, IInteractionLayerMember
{
    public RectTransform blockContainer;

    public RectTransform starAnchor;
    /// <summary>
    /// Counting seconds per 1000 points, before CountingTime clamps the result.
    /// </summary>
    public float timePerThousand = 0.25f;
    public float delayToCountStart = 0.2f;

    private float _scoreTransition;
    private HVBlockList _list;

    public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Postprocessed);

    public InteractionLayer InteractionLayer => InteractionLayer.Dialogs;

    protected override void OnMount()
    {
        // The list must exist before UpdateText, which looks up the "headerText" block inside it.
        _list = HVBlockList.Spawn(this, blockContainer, GenerateBlocks());
        UpdateText(0);
        StartCoroutine(CoScoreCount());
    }

    protected override Pollable OnDiscard()
    {
        // Stops the count tween, whose callback would otherwise keep updating this discarded view.
        DOTween.Kill(this);
        return null;
    }

    private IEnumerable<IUIBlock> GenerateBlocks()
    {
        yield return Block.Space(19f + 10f);
        // The reference name is what UpdateText uses to find and rewrite this block.
        yield return new BText(GenerateHeaderText(0), reference: "headerText", prefabOverride: "BlkTextScreenHeader");
    }

    private void UpdateText(int score)
    {
        _list.FindBlock<BlkText>("headerText").ChangeText(GenerateHeaderText(score));
    }

    private string GenerateHeaderText(int score)
    {
        var config = World.Only<Toplevel.Governing.IGameGovernor>().GameConfig;

        var end = Target.Result;
        string text = end.Heading.ToString().ToUpperInvariant() + "\n";
        if (end.IsShown("scoring_summary", config))
        {
            string diff = World.Only<Empire>().GameConfig.Difficulty.LName;
            string score_text = (string)Localization.LS("menus.game_end.score_summary", null, score);
            // Example: summary items "A" and "B" with difficulty "Hard" give "A :separator: B
            // :separator: Hard :separator: " followed by the localized score text, all as one
            // subheader line.
            string result =
                LinqExtensions.JoinToString(end.SummaryItems.Append(diff).Append(score_text),
                    " :separator: ");
            result = TextStyle.PrepSubheader.Apply(result + "\n");
            text += result;
        }

        if (end.Comment != null)
        {
            text += TextStyle.GameEndComment.Apply((string)end.Comment);
        }

        // Applied last so the defeat style wraps heading, summary and comment together.
        if (end.Defeat)
        {
            text = TextStyle.GameEndDefeat.Apply(text);
        }

        text = RichText.Uppercase(Templating.ProcessString(text, null));
        return text;
    }

    private IEnumerator CoScoreCount()
    {
        var config = World.Only<Toplevel.Governing.IGameGovernor>().GameConfig;

        Latch<int> scoreTicks = 0;

        if (!Target.Result.IsShown("scoring_summary", config))
        {
            // Without a scoring summary the star area is removed, and the header keeps the score 0
            // it got on mount.
            Destroy(starAnchor.gameObject);
            yield break;
        }

        if (Target.Result.ShownElements.Contains("end_banner"))
        {
            // Extra room for the star area when the mission banner is also shown.
            starAnchor.GetComponent<LayoutElement>().preferredHeight += 33f;
        }

        ViewSystem.SpawnView<VScoreStars>(Target).Setup(new VScoreStars.Settings
        {
            canvasAnchor = starAnchor,
            starCount = 0,
        });

        yield return new WaitForSeconds(delayToCountStart);

        var scoring = World.Only<Scoring>();
        // _scoreTransition starts at 0, so the tween drives the fraction from 0 to 1, and each
        // update scales maxScore by it.
        int maxScore = scoring.GetTotals(1f).Item1;
        DOTween.To(() => _scoreTransition, v =>
            {
                _scoreTransition = v;
                // Example: maxScore 1234 at fraction 0.5 gives score 617 and 12 ticks of 50
                // points.
                var score = Mathf.RoundToInt(maxScore * _scoreTransition);
                var ticks = Mathf.FloorToInt(score / 50f);
                scoreTicks.WasNot(ticks);

                Target.Trigger(GameEnd.Events.ScoreDisplayChanged, new GameEnd.DisplayedScore
                {
                    score = score,
                    stars = scoring.FractionalRankAt(score),
                });
                UpdateText(score);
            }, 1f, CountingTime(maxScore, config))
            .SetId(this)
            .SetEase(Ease.OutCubic);
    }

    private float CountingTime(int score, Slipways.General.GameData.GameConfig config)
    {
        if (config.PreviewMode)
        {
            return 0.01f;
        }
        // With the default 0.25 s per thousand, 30000 points take 7.5 s. Any score under 24000
        // gets the 6 s floor, and any score over 40000 gets the 10 s cap.
        return Mathf.Clamp(score / 1000f * timePerThousand, 6f, 10f);
    }

    public UIResult Handle(UIEvent evt)
    {
        // The display consumes no input; every event is passed on.
        return UIResult.Ignored;
    }

    public Slipways.General.UI.Tooltips.Tooltip GenerateTooltip()
    {
        // Places the rank tooltip below the display, offset 50 units downward.
        return Tooltip.With(ScoringViews.GenerateRankTooltip(World), -1f, Tooltip.Direction.Down,
            Vector2.down * 50f, TextStyle.TooltipLight, 0f);
    }
}
