/*
 * Holds exposed rule functions: two relay checks that ignore the node and return a constant, a
 * connectivity rule that accepts every pair, and a salted string hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Slipways.Main.Scripts.Attributes;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Rules
{
public static class ConnectionRules
{
    [Expose]
    public static bool RelayNo(INode node) => false;

    [Expose]
    public static bool RelayYes(INode node) => true;

    [Expose]
    public static NodeConnectivity AcceptAlways(INode node, INode other) => NodeConnectivity.Accepts();

    [Expose]
    public static string Munge(string input)
    {
        var salted = input + "MUNGE_SALT_PLACEHOLDER";
        return Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(salted)));
    }
}
}
