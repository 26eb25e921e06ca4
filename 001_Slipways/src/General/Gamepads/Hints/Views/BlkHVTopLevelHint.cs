/*
 * Renders one top-level hint as a row with an icon and text inside a block list. When the block is
 * added to a list, it spawns a headless row view, fills the icon at iconSize and the templated
 * label text from its hint, and registers the block and view pair with the list.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using TMPro;
using UnityEngine.UI;
using Meve.Extensions;

namespace Slipways.General.Gamepads.Hints.Views {
    [UsesPrefab("Gamepad/BlkHVTopLevelInputHint")]
    public class BlkHVTopLevelInputHint : HeadlessView {
        public Image iconImage = null!;
        public LayoutElement iconLayout = null!;
        public TMP_Text textBox = null!;
        public float iconSize = 45;
        
        public void Setup(InputHint hint) {
            G.IconResolver.SetOnImageWithLayoutElement(iconImage, iconLayout, hint.Icon, iconSize);
            textBox.text = G.Templating.ProcessString((string)hint.Label, null);
        }
    }
    
    // ========================================================================
    
    public class BTopLevelInputHint : IUIBlock {
        private InputHint _hint;
        
        public BTopLevelInputHint(InputHint hint) {
            _hint = hint;
        }
        
        public void AddTo(HVBlockList list) {
            var v = list.ViewSystem.SpawnHeadless<BlkHVTopLevelInputHint>();
            v.Setup(_hint);
            list.Add(this, v);
        }
    }
}
