/*
 * Decides where a flow's delta is stored inside a Stock: each instance holds a selector that
 * returns one of the stock's per-resource dictionaries. Apply adds a flow's delta to that
 * dictionary and to the stock's CategorizedFlows entry for its category and resource. Revoke
 * subtracts the same amounts, so revoking a flow after applying it leaves both tallies as they
 * were.
 */
using System;
using Meve.Collections;
using Meve.Enums;
using Meve.Utilities;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Empires.Flows
{
    public class FlowType : RichEnum
    {
        public static readonly FlowType Income = new FlowType(nameof(Income), stock => stock.PerTurnChanges);
        public static readonly FlowType Modifier = new FlowType(nameof(Modifier), stock => stock.Modifiers);
        public static readonly FlowType ModifierChange = new FlowType(nameof(ModifierChange), stock => stock.ModifierChanges) { IsShown = true };
        public static readonly FlowType LimitIncrease = new FlowType(nameof(LimitIncrease), stock => stock.Limits);
        public static readonly FlowType Drain = new FlowType(nameof(Drain), stock => stock.Drains);

        /// <summary>
        /// Set once in the constructor. RelevantDict calls it afresh on every Apply or Revoke, so
        /// it always reads the stock that was passed in.
        /// </summary>
        Func<Stock, DefaultDict<Resource, int>> _dictFn;

        public bool IsShown { get; private set; } = true;


        FlowType(string enumName, Func<Stock, DefaultDict<Resource, int>> dictFn) : base(enumName)
        {
            _dictFn = dictFn;
        }

        public void Apply(Stock stock, ResourceFlow flow)
        {
            RelevantDict(stock)[flow.resource] += flow.delta;
            stock.CategorizedFlows[(flow.category, flow.resource)] += flow.delta;
        }
        public void Revoke(Stock stock, ResourceFlow flow)
        {
            RelevantDict(stock)[flow.resource] -= flow.delta;
            stock.CategorizedFlows[(flow.category, flow.resource)] -= flow.delta;
        }

        DefaultDict<Resource, int> RelevantDict(Stock stock)
        {
            return _dictFn.Invoke(stock);
        }

    }
}
