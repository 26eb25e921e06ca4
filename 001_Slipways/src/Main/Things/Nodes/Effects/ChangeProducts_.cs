/*
 * Node effects that edit a product list of (resource, source tag) pairs in place. ChangeProducts
 * holds the source tag and static factories for adding products, reducing them, and turning
 * unknown products into a chosen resource. Entries written by these effects carry the effect's own
 * tag. Order values are 0 for adding, 50 for the determine effects and 100 for removal.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects;

public abstract class ChangeProducts : ChangeList<(Resource, string)>
{
    /// <summary>
    /// Tag written next to each product this effect adds or determines; it is null when the factory
    /// gets none.
    /// </summary>
    public string SourceTag { get; protected set; }
    
    protected ChangeProducts()
    {
    }

    protected ChangeProducts(string tag)
    {
        SourceTag = tag;
    }
    
    public static ChangeProducts AddOne(Resource resource, string tag = null) =>
        new AddProducts(1, resource, tag);
    public static ChangeProducts Add(int amount, Resource resource, string tag = null) =>
        new AddProducts(amount, resource, tag);

    /// <summary>
    /// Adds Amount products of Resource.Unknown, which the determine effects can later turn into a
    /// concrete resource.
    /// </summary>
    public static ChangeProducts AddUnknown(int amount, string tag = null) =>
        new AddProducts(amount, Resource.Unknown, tag);

    /// <summary>
    /// hidden only suppresses the effect's short text.
    /// </summary>
    public static ChangeProducts ReduceProduction(int amount, Resource resource, string tag = null, bool hidden = false) =>
        new RemoveProducts(amount, resource, tag, hidden);
    
    public static ChangeProducts DetermineOutput(Resource resource, string tag = null, int? onlyIndex = null) =>
        new DetermineUnknown(resource, tag, onlyIndex);

    /// <summary>
    /// DetermineOneProduct replaces only the first unknown product; DetermineAllProducts passes
    /// once = false so that every unknown is replaced.
    /// </summary>
    public static ChangeProducts DetermineOneProduct(Resource resource, string tag = null) =>
        new DetermineUnknownOutputs(resource, tag);
    
    public static ChangeProducts DetermineAllProducts(Resource resource, string tag = null) =>
        new DetermineUnknownOutputs(resource, tag, false);

}

[System.Serializable]
public class AddProducts : ChangeProducts
{
    [JsonProperty] public int Amount { get; private set; }
    [JsonProperty] public Resource Resource { get; private set; }

    private AddProducts()
    {
    }
    
    public AddProducts(int amount, Resource resource, string tag) : base(tag)
    {
        Amount = amount;
        Resource = resource;
    }

    public override void Apply(IList<(Resource, string)> products)
    {
        // Appends Amount copies of the resource, each tagged with SourceTag; an Amount of zero or
        // less adds nothing.
        for (var i = 0; i < Amount; i++)
        {
            products.Add((Resource, SourceTag));
        }
    }

    public override string ShortText
    {
        get
        {
            // Amounts of one or less show no number, e.g. "+:id:" rather than "+1:id:".
            if (Amount <= 1)
            {
                return "+:" + Resource.ID + ":";
            }

            return $"+{Amount}:{Resource.ID}:";
        }
    }

    public override int EffectHash => 0;
    public override int Order => 0;
}

[System.Serializable]
public class RemoveProducts : ChangeProducts
{
    [JsonProperty] public int Amount { get; private set; }
    [JsonProperty] public Resource Resource { get; private set; }
    [JsonProperty] public bool Hidden { get; private set; }
    
    private RemoveProducts()
    {
    }
    
    public RemoveProducts(int amount, Resource resource, string tag, bool hidden) : base(tag)
    {
        Amount = amount;
        Resource = resource;
        Hidden = hidden;
    }

    public override void Apply(IList<(Resource, string)> products)
    {
        // Walks backwards from the end and removes up to Amount matching entries, so the most
        // recently added ones go first and removing by index never skips an item. E.g. [A, B, A,
        // A] with Amount 2 of A leaves [A, B].
        for (int i = Amount, p = products.Count - 1; p >= 0 && i > 0; p--)
        {
            if (products[p].Item1 == Resource)
            {
                products.RemoveAt(p);
                i--;
            }
        }
    }

    public override string ShortText
    {
        get
        {
            // Hidden removals report null text.
            if (Hidden) return null;
            if (Amount <= 1)
            {
                return "-:" + Resource.ID + ":";
            }

            return $"-{Amount}:{Resource.ID}:";
        }
    }

    public override int EffectHash => 0;
    public override int Order => 100;
}


[System.Serializable]
public class DetermineUnknown : ChangeProducts
{
    [JsonProperty] public Resource Target { get; private set; }
    [JsonProperty] public int? LimitToIndex { get; private set; }
    
    private DetermineUnknown()
    {
    }
    
    public DetermineUnknown(Resource target, string tag, int? onlyIndex = null) : base(tag)
    {
        Target = target;
        LimitToIndex = onlyIndex;
    }
    
    public override void Apply(IList<(Resource, string)> products)
    {
        // Replaces unknown products front to back with Target and this effect's tag; when
        // LimitToIndex has any value, the loop stops after the first replacement.
        for (var i = 0; i < products.Count; i++)
        {
            if (products[i].Item1 == Resource.Unknown)
            {
                products[i] = (Target, SourceTag);
                if (LimitToIndex.HasValue)
                {
                    break;
                }
            }
        }
    }

    public override string ShortText => "";

    public override int EffectHash => 0;
    public override int Order => 50;
}


[System.Serializable]
public class DetermineUnknownOutputs : ChangeProducts
{
    [JsonProperty] public Resource Target { get; private set; }
    [JsonProperty] public bool OnlyOnce { get; private set; }
    
    private DetermineUnknownOutputs()
    {
    }
    
    public DetermineUnknownOutputs(Resource target, string tag, bool once = true) : base(tag)
    {
        Target = target;
        OnlyOnce = once;
    }
    
    public override void Apply(IList<(Resource, string)> products)
    {
        // Same scan as DetermineUnknown, but OnlyOnce decides whether to stop after the first
        // unknown or replace all of them; e.g. [?, X, ?] with OnlyOnce false becomes [T, X, T].
        for (var i = 0; i < products.Count; i++)
        {
            if (products[i].Item1 == Resource.Unknown)
            {
                products[i] = (Target, SourceTag);
                if (OnlyOnce)
                {
                    break;
                }
            }
        }
    }

    public override string ShortText => "";

    public override int EffectHash => 0;
    public override int Order => 50;
}
