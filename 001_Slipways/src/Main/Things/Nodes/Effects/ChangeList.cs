/*
 * Abstract node effect that edits a list of T in place through Apply and exposes an Order value
 * set by each subclass.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects;

public abstract class ChangeList<T> : INodeEffect
{
    public abstract void Apply(IList<T> list);
    public abstract string ShortText { get; }
    public abstract int EffectHash { get; }

    public abstract int Order { get; }

}
