/*
 * Shows one achievement as a cell in the list. Show takes the result chosen by the filter and
 * styles the cell as locked or unlocked. It then adds a difficulty badge, removes the forfeit
 * cross when the achievement can still be earned, and sets up gamepad support and hover
 * highlighting. The cached result drives both the cell text and the tooltip, so Show must run
 * before GenerateTooltip. Progress text appears only while a scenario is being played and the
 * achievement is still achievable.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General;
using Slipways.General.Gamepads;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Tooltips;
using Slipways.Main.RunResults.RunViewing.Filtering;
using Slipways.Toplevel.Governing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Achievements.Views
{
    [UsesPrefab("Achievements/BlkVAchievementCell")]
    public class BlkVAchievementCell : View<Achievement>, IHoverableView, ITooltipped, ISupportsPad
    {
        public Image bgFrame = null!;
        public Image achievementFrame = null!;
        public Image achievementIcon = null!;
        public TMP_Text achievementText = null!;
        public GameObject lockedShade = null!;
        public Image highlight = null!;
        public GameObject forfeitCross = null!;
        public Image badgeImage = null!;
        public Material disabledMaterial = null!;

        public Color dimIconColor = new Color(0.4f, 0.4f, 0.4f);
        public Color dimFrameColor = new Color(0.6f, 0.6f, 0.6f);
        public Color dimBGColor = new Color(0.8f, 0.8f, 0.8f);
        public float textDimAlpha = 0.8f;
        
        private AchievementFilter _filter = null!;
        /// <summary>
        /// Result the filter picked for this achievement; null means the cell is shown as locked.
        /// </summary>
        private AchievementSavedState.AchievementResult? _result;

        public void Show(AchievementFilter filter)
        {
            _filter = filter;
            _result = filter.ShownResult(Target);

            // Whether a result exists decides between the real label and the unknown placeholder.
            achievementText.text = G.Templating.ProcessString(GenerateAchievementText(_result != null));

            G.IconResolver.SetOnImage(achievementIcon, Target.Icon, 63f);
            if (achievementIcon.sprite == null) achievementIcon.enabled = false;
            
            // The highlight starts fully transparent; WhenHovered fades it in and out.
            highlight.color = highlight.color.WithAlpha(0);

            // Difficulty-independent results carry the same value on every basic level, so their
            // badge is hidden. Otherwise the sprite name uses the result's level ordinal, so
            // ordinal 2 picks icon_badge_diff2.
            if (_result != null && !Target.IsDifficultyIndependent) {
                badgeImage.sprite = G.IconResolver.Resolve($"icon_badge_diff{_result.Level.Ordinal}");
                badgeImage.SetNativeSize();
                badgeImage.transform.localScale = Vector3.one * 0.6f;
            }
            else
            {
                badgeImage.enabled = false;
            }

            // The unlocked look is the prefab's own state. Only the locked case changes colors,
            // material and text alpha and shows the shade.
            if (_result == null)
            {
                achievementIcon.color = dimIconColor;
                achievementFrame.color = dimFrameColor;
                bgFrame.color = dimBGColor;
                achievementIcon.material = disabledMaterial;
                achievementText.alpha = textDimAlpha;
                lockedShade.SetActive(true);
            }

            if (Target.IsAchievableNow)
            {
                // The cross is destroyed rather than hidden. It stays visible only for
                // achievements that are not achievable now.
                Destroy(forfeitCross);
            }

            SetupGamepad();
            ListenTo(Hovering.Events.HoverChanged, WhenHovered, this);
        }

        private string GenerateAchievementText(bool unlocked)
        {
            var isScenario = World.Only<IGameGovernor>().GameContext == GameContext.PlayingScenario;
            
            string s = unlocked ? Target.Label : Localization.LS("achievement.unknown");
            s += RichText.ParagraphSpacer(0.2f);
            s += TextStyle.TooltipText.Apply(Target.Description);
            // Progress is shown only for locked achievements that can still be earned during a
            // scenario. The nobr tag keeps the bracketed progress on one line.
            if (isScenario && !unlocked && Target.IsAchievableNow)
            {
                string? progText = Target.GetProgressText();
                if (progText != null)
                {
                    progText = TextStyle.AchievementProgress.Apply(" <nobr>(" + progText + ")</nobr>");
                    s += progText;
                }
            }

            return s;
        }

        private void WhenHovered(bool hovered)
        {
            if (hovered) SoundCue.ButtonHover.Play();
            AnimateHighlight(hovered ? 1 : 0);
        }

        public UIResult Handle(UIEvent evt)
        {
            // Ignores every UI event; hover effects come from the HoverChanged listener set up in
            // Show.
            return UIResult.Ignored;
        }

        /// <summary>
        /// Builds a bold completion header. When there is anything more to say, it adds a body of
        /// lines: the highest difficulty for difficulty-dependent unlocks, the completion text,
        /// current progress, and a line when the achievement is not achievable.
        /// </summary>
        public Tooltip GenerateTooltip()
        {
            var isScenario = World.Only<IGameGovernor>().GameContext == GameContext.PlayingScenario;
            var result = _result;
            var unlocked = result != null;

            var completionLabel = result != null
                ? Localization.LS("achievement.ui.completed")
                : Localization.LS("achievement.ui.incomplete");

            var contents = new List<string>();
            if (unlocked)
            {
                if (!Target.IsDifficultyIndependent)
                {
                    // The null-forgiving access holds because unlocked is true only when the
                    // result is non-null.
                    contents.Add(Localization.LS("achievement.highest_difficulty", null, $"*{_result!.Level.LName}*"));
                }

                contents.Add(Target.GetCompletionText(result));
            }

            var achievable = Target.IsAchievableNow;
            // Unlike the cell text, the tooltip also asks the filter whether to show progress, and
            // it shows progress for unlocked achievements too.
            if (isScenario && _filter.ShowProgress(Target) && achievable)
            {
                var text = Target.GetProgressText();
                if (text != null) contents.Add(Localization.LS("achievement.ui.current_progress", null, text));
            }

            if (!achievable)
            {
                var text = TextStyle.Bad.Apply("" + achievable);
                contents.Add(text);
            }

            var tooltipBody = contents.JoinToString("\n");
            // An empty body leaves only the header, instead of adding an empty second text block.
            var blocks = tooltipBody != ""
                ? new IUIBlock[]
                {
                    Block.Text(completionLabel, null, null, TextStyle.TooltipLightBolded, TextAlignmentOptions.Center),
                    Block.Text(tooltipBody, null, null, TextStyle.TooltipLight, TextAlignmentOptions.Center)
                }
                : new IUIBlock[] { Block.Text(completionLabel, null, null, TextStyle.TooltipLightBolded, TextAlignmentOptions.Center) };
            
            // The tooltip is 280 wide, opens upward and is shifted 12 units down.
            return Tooltip.With(blocks, 280, Tooltip.Direction.Up, Vector2.down * 12);
        }

        public PadAware PadLogic { get; private set; } = null!;

        private void SetupGamepad()
        {
            PadLogic = PadAware.Setup(this, pa =>
            {
                pa.Transform(transform);
                pa.SupportsHover();
            });
        }

        private Tween AnimateHighlight(float light)
        {
            // A 0.15 second fade to the given alpha: 1 when hovered, 0 otherwise.
            return highlight.DoAlpha(light, 0.15f);
        }
    }
}
