/*
 * Mission card view that places an alien portrait in its "Portrait" slot and can grey out the
 * portrait and the background.
 */
using Slipways.General.UI;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Views;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


namespace Slipways.Main.Empires.Scores.Views
{
    public class BlkHVMissionCard : BlkHVModular
    {
        public Image mainBackground;
        
        public void SetPortrait(Race race)
        {
            var portraitSlot = _elements["Portrait"];
            _portrait = HVAlienPortrait.Spawn(this, race, portraitSlot, new());
            // Shifts the portrait 200 units down within its slot.
            _portrait.GetComponent<RectTransform>().anchoredPosition = Vector2.down * 200;
            Show("Portrait");
        }

        private HVAlienPortrait _portrait;

        public void Darken()
        {
            // The portrait exists only after SetPortrait; without it, only the background darkens.
            if (_portrait != null)
            {
                _portrait.SetDarkened(true);
            }
            mainBackground.color = new Color(0.5f, 0.5f, 0.5f, 1f);
        }


    }
}
