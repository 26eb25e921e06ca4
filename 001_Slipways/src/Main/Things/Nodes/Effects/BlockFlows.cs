/*
 * Serializable node effect that blocks resource flows of one category: Blocks compares a flow's
 * category with the stored one. NegativeHappiness returns a fixed set of blocks covering shortage,
 * export and unemployment categories.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects;

[System.Serializable]
public class BlockFlows : INodeEffect
{
    [JsonProperty] public FlowCategory Category { get; private set; }

    private BlockFlows()
    {
    }

    private BlockFlows(FlowCategory category)
    {
        Category = category;
    }

    /// <summary>
    /// Built once and shared, so every caller of NegativeHappiness gets the same five instances.
    /// </summary>
    private static readonly BlockFlows[] NegativeHappinessList =
    {
        OfCategory(FlowCategory.ResourceShortages),
        OfCategory(FlowCategory.PastShortages),
        OfCategory(FlowCategory.ShortageGettingWorse),
        OfCategory(FlowCategory.NoExport),
        OfCategory(FlowCategory.Unemployment),
    };

    public static BlockFlows OfCategory(FlowCategory category) => new(category);

    public static IEnumerable<BlockFlows> NegativeHappiness() => NegativeHappinessList;

    public string ShortText => "";
    /// <summary>
    /// The hash depends only on the category, so two blocks of the same category hash alike.
    /// </summary>
    public int EffectHash => $"Blocked:{Category}".GetHashCode();

    public virtual bool Blocks(ResourceFlow flow)
    {
        return flow.category == Category;
    }
}
