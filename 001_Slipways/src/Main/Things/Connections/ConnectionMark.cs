/*
 * Marks a connection either as static, with no flow direction, or as flowing toward a given node.
 */
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Things.Connections
{
  public class ConnectionMark {
    public INode FlowDirection { get; private set; }

    public static ConnectionMark Static() => new();
    public static ConnectionMark InDirectionOf(INode node) => new() { FlowDirection = node };
  }
}
