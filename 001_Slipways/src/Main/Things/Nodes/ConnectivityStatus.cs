/*
 * Says whether a node accepts, rejects or ignores connections.
 */
namespace Slipways.Main.Things.Nodes
{
    public enum ConnectivityStatus
    {
        AcceptsConnections = 0,
        RejectsConnections = 1,
        IgnoresConnections = 2
    }
}
