/*
 * Holds an ordered chain of connections from one node to another. Two paths are equal only when
 * they have the same connections in the same order. Inverted gives the reverse chain, for the trip
 * back.
 */
using Slipways.Main.Things.Connections;
using System;
using System.Linq;

namespace Slipways.Main.Empires.Reachables {
    public struct ReachPath : IEquatable<ReachPath> {
        public IConnection[] connections;

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (obj is ReachPath) {
                var path = (ReachPath)obj;
                return Equals(path);
            }

            return false;
        }

        public override int GetHashCode() {
            // XOR does not depend on order, so a path and its reverse hash the same; equal paths
            // therefore always share a hash.
            return connections.Aggregate(324508366, (current, conn) => current ^ conn.GetHashCode());
        }

        public bool Equals(ReachPath other) {
            if (other.connections.Length != connections.Length) {
                return false;
            }

            for (var i = 0; i < connections.Length; i++) {
                // Compares references position by position.
                if (connections[i] != other.connections[i]) {
                    return false;
                }
            }

            return true;
        }

        public int Length => connections.Length;

        public bool Uses(IConnection conn) {
            return connections.Contains(conn);
        }

        public ReachPath Inverted() {
            var a = new IConnection[Length];
            // Works on a copy, so reversing leaves this path's array untouched.
            Array.Copy(connections, a, connections.Length);
            Array.Reverse(a);
            return new ReachPath { connections = a };
        }
    }
}
