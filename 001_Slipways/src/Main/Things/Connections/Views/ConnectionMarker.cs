/*
 * Sets a static connection mark on the parent connection while this element exists, and clears it
 * to null on discard.
 */
using Meve.Worlds.Elements;

namespace Slipways.Main.Things.Connections.Views
{
    public class ConnectionMarker : Element<IConnection>
    {
        protected override void OnInitialize()
        {
            ParentModel.Mark(ConnectionMark.Static());
        }

        protected override void OnDiscard()
        {
            ParentModel.Mark(null);
        }
    }
}
