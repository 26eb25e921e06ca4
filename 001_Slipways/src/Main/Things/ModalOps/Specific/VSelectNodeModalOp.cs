/*
 * Lets the player pick one of the operation's eligible nodes. A VNodeSelector is spawned on each
 * eligible node, and clicking it hands that node to Pick. A gamepad map cursor is then added that
 * can only land on those same nodes, with button 1 cancelling the operation. The cursor is
 * discarded when this view is about to be discarded.
 */
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Planets;
using Slipways.General.Gamepads.Emulation;
using Slipways.Main.Things.ModalOps.Views;
using UnityEngine;

namespace Slipways.Main.Things.ModalOps.Specific
{
    using General.Cursors;
    using General.Gamepads;

    using Meve.Worlds.Services;
    using Meve.Worlds.UI;
    using Meve.Worlds.UI.Events;
    using Meve.Worlds.UI.Sources;

    using States;
    using States.Interactions;
    
    [NoPrefab]
    public class VSelectNodeModalOp : View<SelectNodeModalOp>
    {
        protected override void OnMount()
        {
            var settings = new VNodeSelector.Settings
            {
                owner       = this,
                whenClicked = (node, _) =>
                {
                    Target.Pick(node);
                }
            };

            // The selectors are spawned before SetupGamepad runs, so the cursor's
            // resolveViewForModel can find a VNodeSelector for every node it is allowed to select.
            foreach (var node in Target.EligibleNodes)
                VNodeSelector.Spawn(ViewSystem, node, settings);
            
            SetupGamepad();
        }

        private void SetupGamepad()
        {
            var cursor = World.Add(new UniversalMapCursor(new UniversalMapCursor.Settings
            {
                topLevelStackMember = true,
                filterSelectables   = m => Target.EligibleNodes.Contains(m),
                resolveViewForModel = m => m.View<VNodeSelector>(),
                additionalPCCSetup = pcc =>
                {
                    pcc.Button(1).Hint("cancel", General.Gamepads.Hints.HintPriority.Cancel).Do(() => Target.Cancel());
                }
            }));
            
            // The cursor was added to the World rather than under this view, so it must be
            // discarded here or it would outlive the operation.
            this.ListenTo<View>(View.Events.BeforeViewDiscarded, () => cursor.Discard(), this);
        }
    }
}
