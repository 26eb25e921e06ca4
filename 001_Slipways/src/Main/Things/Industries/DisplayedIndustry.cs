/*
 * Builds an editable snapshot of one industry level's needs, products and producing state, then
 * renders it as input/output text. The constructor copies the level's needs and products into
 * lists that callers may replace. GetDisplayedText turns both lists into styled resource entries
 * and passes them to ResourceText.
 */
using System.Linq;
using Slipways.General.Templates;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Industries
{
    public class DisplayedIndustry
    {
        public INode Node { get; }
        public IndustryKind Kind { get; }
        public int Level { get; }
        public System.Collections.Generic.IList<NeedSpec> ShownNeeds { get; set; }
        public System.Collections.Generic.IList<Resource> ShownProducts { get; set; }
        public bool ShownAsProducing { get; set; }
        /// <summary>
        /// The level is looked up by indexing kind.Levels directly, not through IndustryKind.Level,
        /// so it must be below Levels.Count or the indexer throws.
        /// </summary>
        public DisplayedIndustry(INode node, IndustryKind kind, int level)
        {
            Node = node;
            Kind = kind;
            Level = level;

            // Defaults
            var industryLevel = kind.Levels[level];
            ShownNeeds = industryLevel.GetNeeds().ToList();
            ShownProducts = industryLevel.GetProducts().ToList();
            ShownAsProducing = industryLevel.IsProducing;
        }

        public string GetDisplayedText()
        {
            // A need with no resource is shown as the "?" resource but keeps its own icon.
            var needs = ShownNeeds.Select(n => new DisplayedResource
            {
                resource = n.Resource ?? Resource.All["?"],
                icon = n.Icon,
                flags = ResourceDisplayFlags.NormalStyle,
            }).ToArray();

            var products = ShownProducts.Select(p => new DisplayedResource
            {
                resource = p,
                icon = p.Icon,
                flags = ResourceDisplayFlags.NormalStyle,
            }).ToArray();

            // Only the last product is marked Locked. For example, with products [A, B] shown as
            // not producing, B gets the Locked flag and A keeps the normal style.
            if (!ShownAsProducing && products.Length > 0)
                products[^1].flags |= ResourceDisplayFlags.Locked;

            return ResourceText.StringifyInputOutput(needs, products);
        }

    }
}
