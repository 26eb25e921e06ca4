/*
 * Opens a modal gamepad focus over the HUD. It spawns a dimming modal blocker on the Dialogs layer
 * and builds a PadNavGroup from five HUD containers, each scanned under its own group name. A
 * starting item is chosen from the direction the focus was entered from. Button 1 exits by
 * discarding the model, and OnDiscard removes the blocker with it.
 */
namespace Slipways.General.Gamepads.Emulation
{
    using System.Collections.Generic;
    using System.Linq;
    using Meve.Worlds.Models;
    using Meve.Worlds.Persistence.Attributes;
    using Slipways.General.Canvases;
    using Slipways.General.Gamepads.Hints;
    using Slipways.General.UI;
    using Slipways.General.UI.DumbElements;
    using Slipways.Main.Empires;
    using Slipways.Main.Empires.Conds;
    using Slipways.Main.Empires.Conds.Views;
    using Slipways.Main.Empires.HUDs;
    using Slipways.Main.Empires.Messages;
    using Slipways.Main.Empires.Messages.Views;
    using Slipways.Main.Empires.Views;
    using Slipways.Main.Shelves;
    using UnityEngine;

    [Transient]
    public class PadHudFocus : Model
    {
        private PadNavGroup _png;
        private HVModalBlocker _blocker;
        private Vector2 _initialDirection;

        public PadHudFocus(Vector2 initialDirection)
        {
            _initialDirection = initialDirection;
        }

        protected override void OnInitialize()
        {
            SetupGamepad();

            // Listens for PadStack changes with this model as the listener context.
            World.Only<PadStack>().ListenTo(Model.Events.AfterChanged, () =>
            {
                if (ModelState == ModelState.Discarded)
                {
                    Discard();
                }
            }, this);
        }

        protected override void OnDiscard()
        {
            _blocker?.Discard();
        }

        public void SetupGamepad()
        {
            var overlay = Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
            // The blocker dims to 0.9 and blocks hover, and its whenDismissed callback always
            // returns false.
            _blocker = HVModalBlocker.Spawn(Services.Get<Meve.Worlds.Views.ViewSystem>(), overlay, new HVModalBlocker.Settings
            {
                blockHover = true,
                dimming = 0.9f,
                whenDismissed = (_) => false,
            });

            // Discards any previous group, so calling SetupGamepad again replaces the navigation
            // group.
            _png?.Discard();
            _png = PadNavGroup.Setup(this, png =>
            {
                foreach (var (tf, group, sparse) in RelevantContainers())
                {
                    png.ScanItemsFrom(tf, group, sparse);
                }

                // The default item is set only when one is found.
                var def = FindDefaultFor(png, _initialDirection);
                if (def != null)
                {
                    png.SetDefault(def);
                }

                png.Button(1)
                    .Hint("exit", HintPriority.Cancel)
                    .Do(Discard);
            });
        }

        /// <summary>
        /// Each tuple holds a container transform, its group name and a sparse flag passed to
        /// ScanItemsFrom. Only the condition bar is scanned as sparse.
        /// </summary>
        private IEnumerable<(Transform, string, bool)> RelevantContainers()
        {
            yield return (World.Only<Empire>().View<VResourcesHUD>().transform, "resources", false);
            yield return (World.Only<GlobalConditions>().View<VConditionBar>().container, "conds", true);
            yield return (World.Only<MessageBar>().View<VMessageBar>().messageHost, "messages", false);
            yield return (World.Only<UIMTabHUD>().View<VTabHUD>().transform, "bottom", false);
            yield return (World.Only<UIMShelf>().View<VShelf>().transform, "shelf", false);
        }

        private IPadAware FindDefaultFor(PadNavGroup png, Vector2 direction)
        {
            // Directions are compared exactly, so zero, diagonal or scaled vectors fall to the
            // last branch and get no default.
            if (direction == Vector2.down)
            {
                return png.ChildrenInGroup("bottom")
                    .FirstOrDefault(pa => (pa.Owner as VTabButton)?.index == 2);
            }
            else if (direction == Vector2.up)
            {
                return png.ChildrenInGroup("conds")
                    .LastOrDefault();
            }
            else if (direction == Vector2.left)
            {
                // When there are no messages, entering from the left behaves like entering from
                // above: it picks the last condition.
                return
                    png.ChildrenInGroup("messages").FirstOrDefault() ??
                    FindDefaultFor(png, Vector2.up);
            }
            else if (direction == Vector2.right)
            {
                return png.ChildrenInGroup("resources")
                    .LastOrDefault();
            }
            else
            {
                return null;
            }
        }
    }
}
