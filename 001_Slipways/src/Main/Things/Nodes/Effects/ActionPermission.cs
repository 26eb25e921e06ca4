/*
 * Wraps a delegate as a node effect that decides whether a node action is permitted; Check hands
 * the action straight to it.
 */
using System;
using Slipways.General.Permissions;
using Slipways.Main.GameActions;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects;

public class ActionPermission : INodeEffect
{
    private Func<NodeAction, Permission> _fn;

    private ActionPermission(Func<NodeAction, Permission> fn)
    {
        _fn = fn;
    }

    public static ActionPermission Calling(Func<NodeAction, Permission> fn)
    {
        return new ActionPermission(fn);
    }

    public Permission Check(NodeAction na)
    {
        // The permission comes only from the wrapped delegate; nothing else is consulted.
        return _fn(na);
    }

    public string ShortText => null;
    public int EffectHash => 0;

}
