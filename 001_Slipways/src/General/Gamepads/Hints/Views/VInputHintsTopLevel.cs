/*
 * Shows the top-level hints as a vertical block list on the HUD canvas layer. On mount it moves
 * itself to the offset set for the current scene. On each change to the hints element it selects
 * the top-level hints, sorted by descending SortOrder. Only when that ordered list differs from
 * the previous one does it discard the whole block list and build a new one.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Scenes;
using Meve.Worlds.Views;
using Slipways.General.Lists;
using Slipways.General.UI.BlockLists;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.General.Gamepads.Hints.Views {
    [UsesPrefab("Gamepad/VInputHintsTopLevel")]
    public class VInputHintsTopLevel : View<GamepadInputHints> {
        public RectTransform positionTransform = null!;
        public RectTransform contentHost = null!;
        
        // Positioning that depends on the current scene
        [System.Serializable]
        public class KeyedPositioning {
            public string scene = null!;
            public Vector2 anchorOffset;
        }
        public KeyedPositioning[] positioningForScenes = [];
        
        public override Transform DetermineHost() =>
            Services.Get<Slipways.General.Canvases.CanvasService>().Layer(Slipways.General.Canvases.CanvasLayer.HUD);
        
        protected override void OnMount() {
            PositionForScene();
            Target.ListenTo(
                Model.Events.AfterChanged,
                UpdateViews
            );
            UpdateViews();
        }
        
        private void PositionForScene() {
            var sn = SceneRoot.GetCurrentRoot<SceneRoot>().GetType().Name;
            var pos = positioningForScenes.FirstOrDefault(kp => kp.scene == sn);
            if (pos is not null) positionTransform.anchoredPosition = pos.anchorOffset;
        }
        
        private HVBlockList? _list;
        private List<InputHint> _hints = [];
        
        private void RefreshBlockList() {
            // The previous list is discarded before the new one is spawned, so only one block list
            // sits under contentHost.
            _list?.Discard();
            _list = HVBlockList.Spawn(this, contentHost, GenerateBlocks());
            _list.vGroup.spacing = 2;
        }
        
        private IEnumerable<IUIBlock> GenerateBlocks() {
            foreach (var h in _hints) {
                yield return new BTopLevelInputHint(h);
            }
        }
        
        private void UpdateViews() {
            var hints = Target.ActiveHints
                .Where(h => h.Location is TopLevelHintLocation)
                .OrderBy(h => -((TopLevelHintLocation)h.Location).SortOrder)
                .ToList();
            // Hints are compared by reference and used as they are, and removals need no cleanup;
            // the block list is rebuilt only when this call reports a change.
            bool changed = ListSync.Sync<InputHint, InputHint>(
                _hints,
                hints,
                (act, r) => act == r,
                r => r,
                act => { }
            );
            if (changed) RefreshBlockList();
        }
    }
}
