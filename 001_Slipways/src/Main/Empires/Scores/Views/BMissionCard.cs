/*
 * Builds a mission card for one council member. AddTo spawns a BlkHVMissionCard and fills in the
 * portrait, the race name with its satisfaction level, and one text block per quest. It then hides
 * the Score and From slots, and darkens the card when the level is 0.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Utilities;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Empires.Quests;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Views;
using UnityEngine;
using UI = Slipways.General.UI;
using UnityEngine.UI;
using TMPro;

namespace Slipways.Main.Empires.Scores.Views
{
    public class BMissionCard : IUIBlock
    {
        private CouncilMember Member { get; }
        private NewStyleQuest[] Quests { get; }

        public BMissionCard(CouncilMember member, IEnumerable<NewStyleQuest> quests)
        {
            Member = member;
            // Copies the quests into an array, so later changes to the source sequence don't alter
            // the card.
            Quests = quests.ToArray();
        }

        public void AddTo(HVBlockList list)
        {
            var bMisCard = list.ViewSystem.SpawnHeadless<BlkHVMissionCard>();
            var race = Member.Race;
            bMisCard.SetPortrait(race);
            bMisCard.SetText("Respect", RespectText(Member));
            var blocks = Quests.SelectMany(DescriptiveBlocks);
            bMisCard.SetBlocks("Blocks", blocks);
            bMisCard.Hide("Score");
            bMisCard.Hide("From");
            if (Member.SatisfactionLevel == 0)
            {
                bMisCard.Darken();
            }
            list.Add(this, bMisCard);
        }

        private string RespectText(CouncilMember councilMember)
        {
            var text = "<uppercase>" + councilMember.Race.LName + "\n";
            
            // A level above 0 shows in the positive color, and level 0 in subdued text.
            var color = councilMember.SatisfactionLevel > 0 ? UI.UIColors.PositiveValue : UI.UIColors.TextSubdued;
            var level = Localization.L("races.satisfaction_level", "Level {1}", councilMember.SatisfactionLevel).WithColor(color);
            // The level line is set at 70% size beneath the race name.
            text += RichText.WithSize(level, 0.7f);
            return text;
        }
        
        private IEnumerable<IUIBlock> DescriptiveBlocks(NewStyleQuest quest)
        {
            var forLabel = Localization.L("quests.for_level", "*To get to level {1}:*", quest.Member.SatisfactionLevel + 1);
            forLabel.Aligned("center");
            
            var str = quest.Info.FullDescription;

            var style = UI.TextStyle.MissionCardText;
            // Each quest contributes only its full description, in the mission-card text style.
            yield return Block.Text(str, null, null, style);
        }
    }
}
