/*
 * Node effects that edit a list of need specs in place. ChangeNeeds offers static factories that
 * build the concrete subclasses: adding one need, adding special unknown needs, removing one need,
 * and the obsolete replacement. Each subclass is JSON-serializable through a private parameterless
 * constructor and private setters. Each carries a distinct Order value (0, 5, 10 or 20).
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Newtonsoft.Json;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Nodes.Effects;

public abstract class ChangeNeeds : ChangeList<NeedSpec>
{
    public static ChangeNeeds AddOne(Resource resource, bool forced = false) =>
        new AddNeeds(NeedSpec.Simple(resource), forced);
    public static ChangeNeeds AddOne(NeedSpec spec, bool forced = false) =>
        new AddNeeds(spec, forced);
    public static ChangeNeeds AddUnknowns(int count) => 
        new AddUnknowns(count);
    public static ChangeNeeds Remove(Resource resource) => 
        new RemoveNeeds(resource);
    [System.Obsolete]
    public static ChangeNeeds Replace(Resource from, Resource to) => 
        new ReplaceNeeds(from, to);
    
}

[System.Serializable]
public class AddNeeds : ChangeNeeds
{
    [JsonProperty] public NeedSpec Spec { get; private set; }
    [JsonProperty] public bool Forced { get; private set; }

    private AddNeeds()
    {
    }
    
    public AddNeeds(NeedSpec spec, bool forced)
    {
        Spec = spec;
        Forced = forced;
    }

    public override void Apply(IList<NeedSpec> needs)
    {
        // Unless forced, a simple need is skipped when the list already has a need for that
        // resource; non-simple specs are always added. E.g. needs [R] plus a simple R adds
        // nothing, but a forced one gives [R, R].
        if (!Forced && Spec.IsSimple && needs.Any(n => n.Resource == Spec.Resource))
            return;
        needs.Add(Spec);
    }

    public override string ShortText => "+<space=-0.2em>:" + Spec.Resource.ID + ":<space=-0.55em>:arrow:";
    public override int EffectHash => 0;

    public override int Order => 0;
}

[System.Serializable]
public class AddUnknowns : ChangeNeeds
{
    [JsonProperty] public int Count { get; private set; }

    private AddUnknowns()
    {
    }

    public AddUnknowns(int count)
    {
        Count = count;
    }

    public override void Apply(IList<NeedSpec> needs)
    {
        // Appends Count special needs; a Count of zero or less adds nothing.
        for (var i = 0; i < Count; i++)
        {
            needs.Add(NeedSpec.Special());
        }
    }

    public override string ShortText => null;
    public override int EffectHash => 0;

    public override int Order => 5;
}

[System.Serializable]
public class RemoveNeeds : ChangeNeeds
{
    [JsonProperty] public Resource Resource { get; private set; }

    private RemoveNeeds()
    {
    }

    public RemoveNeeds(Resource resource)
    {
        Resource = resource;
    }

    public override void Apply(IList<NeedSpec> needs)
    {
        // Removes only the first need whose resource matches, then stops; with no match the list
        // is left unchanged.
        for (var i = 0; i < needs.Count; i++)
        {
            if (needs[i].Resource == Resource)
            {
                needs.RemoveAt(i);
                return;
            }
        }
    }

    public override string ShortText => "-<space=-0.2em>:" + Resource.ID + ":<space=-0.55em>:arrow:";
    public override int EffectHash => 0;

    public override int Order => 20;
}


[System.Serializable]
[System.Obsolete]
public class ReplaceNeeds : ChangeNeeds
{
    [JsonProperty] public Resource From { get; private set; }
    [JsonProperty] public Resource To { get; private set; }

    private ReplaceNeeds()
    {
    }

    public ReplaceNeeds(Resource from, Resource to)
    {
        From = from;
        To = to;
    }

    public override void Apply(IList<NeedSpec> needs)
    {
        // If the target resource is already needed, the source need is dropped instead of
        // replaced, so the target is not doubled; only its first occurrence is removed.
        if (needs.Any(n => n.Resource == To))
        {
            var index = needs.IndexWhere(n => n.Resource == From);
            if (index >= 0)
                needs.RemoveAt(index);
            return;
        }

        // Otherwise every need on the source resource becomes a simple need on the target,
        // discarding whatever else the old spec held.
        for (var i = 0; i < needs.Count; i++)
        {
            if (needs[i].Resource == From)
            {
                needs[i] = NeedSpec.Simple(To);
            }
        }
    }

    public override string ShortText => $"(:{From.ID}::arrow::{To.ID}:)";
    public override int EffectHash => 0;
    
    public override int Order => 10;
}
