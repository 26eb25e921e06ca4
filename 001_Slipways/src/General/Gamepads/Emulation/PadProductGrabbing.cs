/*
 * Builds a gamepad navigation group over one node's tag view, scanned as group "main", with button
 * 1 bound to cancel by discarding the model. It also listens for PadStack changes, using this
 * model as the listener context.
 */
namespace Slipways.General.Gamepads.Emulation
{
    using Meve.Worlds.Models;
    using Meve.Worlds.Persistence.Attributes;
    using Slipways.General.Gamepads.Hints;
    using Slipways.Main.Things.Nodes;
    using Slipways.Main.Things.Nodes.Views;

    [Transient]
    public class PadProductGrabbing : Model
    {
        private INode _target;

        public PadProductGrabbing(INode target)
        {
            _target = target;
        }

        protected override void OnInitialize()
        {
            SetupGamepad();

            World.Only<PadStack>().ListenTo(Model.Events.AfterChanged, () =>
            {
                if (ModelState == ModelState.Discarded)
                {
                    Discard();
                }
            }, this);
        }

        private void SetupGamepad()
        {
            PadNavGroup.Setup(this, png =>
            {
                // Requires the target node to have a VNodeTag view when the group is built.
                var vtag = _target.View<VNodeTag>();

                png.ScanItemsFrom(vtag.transform, "main");

                png.Button(1)
                    .Hint("cancel", HintPriority.Cancel)
                    .Do(Discard);
            });
        }
    }
}
