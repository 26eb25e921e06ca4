/*
 * Represents one signed change of a single resource, tagged with the category that decides how it
 * is stored and displayed. The factory methods fill in the category's localized name when no
 * description is given. Apply and Revoke hand the flow to its category's FlowType to update a
 * Stock. The static helpers total flows either per resource across a set or for one resource at a
 * node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Collections;
using Meve.Utilities;
using Slipways.General.Localizations;
using Slipways.General.Templates;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Empires.Flows
{
    public struct ResourceFlow : INodeEffect, IGlobalEffect
    {
        public FlowCategory category;
        public Resource resource;
        public int delta;
        public LocalizedString description;

        public FlowType Type => category.FlowType;

        public static ResourceFlow Cash(int delta, FlowCategory category, LocalizedString desc = null)
            => Flow(Resource.Cash, delta, category, desc);
        public static ResourceFlow Science(int delta, FlowCategory category, LocalizedString desc = null)
            => Flow(Resource.Science, delta, category, desc);
        public static ResourceFlow Happiness(int delta, FlowCategory category, LocalizedString desc = null)
            => Flow(Resource.Happiness, delta, category, desc);

        public static ResourceFlow Flow(Resource resource, int delta, FlowCategory category, LocalizedString desc = null)
            => new ResourceFlow { category = category, delta = delta, resource = resource, description = desc ?? category.LSName };

        public override string ToString()
        {
            return $"{delta}{resource.ID} ({description})";
        }

        public string ShortText => category.HideIndividualFlows ? "" : ResourceText.Delta(resource, delta);

        /// <summary>
        /// Built only from delta, resource ID and category, so two flows that differ just in
        /// description hash alike.
        /// </summary>
        public int EffectHash => $"{delta}{resource.ID}{category}".GetHashCode();


        public void Apply(Stock stock) => Type.Apply(stock, this);
        public void Revoke(Stock stock) => Type.Revoke(stock, this);


        /// <summary>
        /// Only Income and Modifier flows are counted; ModifierChange, LimitIncrease and Drain are
        /// skipped. Totals come out in resource Ordinal order with zeros dropped. For example, cash
        /// +5, cash -5 and science +2 yield only science +2, filed under category Other.
        /// </summary>
        public static IEnumerable<ResourceFlow> AggregatePerResource(IEnumerable<ResourceFlow> flows)
        {
            DefaultDict<Resource, int> perResource = new DefaultDict<Resource, int>(0);

            foreach (ResourceFlow flow in flows)
            {
                if (flow.category.FlowType == FlowType.Income || flow.category.FlowType == FlowType.Modifier)
                {
                    perResource[flow.resource] += flow.delta;
                }
            }
            foreach (Resource res in perResource.Keys.OrderBy(r => r.Ordinal))
            {
                if (perResource[res] != 0)
                {
                    yield return new ResourceFlow { category = FlowCategory.Other, delta = perResource[res], resource = res};
                }
            }
        }

        /// <summary>
        /// Unlike AggregatePerResource, this sums every cached ResourceFlow for the resource,
        /// whatever its type.
        /// </summary>
        public static int TotalFlowAtNode(Resource resource, INode node) => 
            node.GetCachedEffects().OfType<ResourceFlow>()
            .Where(rf => rf.resource == resource)
            .Sum(rf => rf.delta);
    }
}
