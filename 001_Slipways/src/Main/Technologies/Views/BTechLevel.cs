/*
 * Renders one tech level as a titled block: a localized, uppercased bar, an optional info block,
 * then one selector button per technology, laid out in rows. Each row is cloned from the block's
 * row template. The list drills into each row so its buttons land inside it, then escapes back out
 * before the next row and after the last.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Utilities;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using UnityEngine;

namespace Slipways.Main.Technologies.Views
{
    public class BTechLevel : IUIBlock
    {
        public IReadOnlyList<KnownTech> Technologies { get; }
        public int Number { get; }
        public TechLevelInfo AdditionalInfo { get; }
        
        public BTechLevel(int number, IEnumerable<KnownTech> technologies, TechLevelInfo additionalInfo)
        {
            Number = number;
            // ToArray copies the sequence, so the row layout works from a fixed count.
            Technologies = technologies.ToArray();
            AdditionalInfo = additionalInfo;
        } 

        public void AddTo(HVBlockList list)
        {
            var block = Block.SpawnUI<BlkTechLevel>();
            var rowSize = 0;
            var numTechs = Technologies.Count;
            GameObject row = null;
            
            list.Add(this, block);
            block.barText.text = ((string) Localization.LS("tech.level.bar", null, Number)).Uppercase();

            // The info block goes into the holder ahead of the rows. The DrillDown/EscapeUp pair
            // leaves the list positioned back at the level block.
            if (AdditionalInfo != null)
            {
                var btInfo = new BTechLevelInfo(AdditionalInfo);
                list.DrillDown(block.holder);
                btInfo.AddTo(list);
                list.EscapeUp();
            }
            
            foreach (var tech in Technologies)
            {
                // rowSize counts the slots left in the current row; reaching zero opens a new row.
                if (rowSize <= 0)
                {
                    var isFirstLine = numTechs == Technologies.Count; // we didn't subtract yet
                    if (!isFirstLine)
                    {
                        list.EscapeUp();
                    }

                    row = Object.Instantiate(block.rowTemplate, block.holder);
                    row.SetActive(true);
                    list.DrillDown(row.GetComponent<RectTransform>());
                    // Rows after the first get a top padding of -18, which pulls them up against
                    // the row above.
                    if (!isFirstLine)
                    {
                        var hov = row.GetComponent<Slipways.General.UI.LayoutExtensions.ExtendedHOrVLayoutGroup>();
                        hov.padding.top = -18;
                    }

                    // Example with 9 techs: the first row gets 4, then 5 remain so the next row
                    // gets 3, and the last row holds the final 2. Example with 5 techs: rows of 3
                    // and 2.
                    rowSize = NextRowSize(numTechs);
                }

                new BTechSelectorButton(tech).AddTo(list);
                numTechs--;
                rowSize--;
            }

            // row stays null only when there were no technologies, in which case there is no row
            // to escape from.
            if (row != null)
            {
                list.EscapeUp();
            }
        }

        /// <summary>
        /// Exactly five remaining gives 3, so five splits 3+2 rather than 4+1. Every other count
        /// gets 4.
        /// </summary>
        private int NextRowSize(int techsRemaining)
        {
            if (techsRemaining == 5)
            {
                return 3;
            }

            return 4;
        }
    }
}
