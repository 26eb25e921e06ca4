/*
 * Produces the flows that belong to the empire as a whole rather than to any node: every
 * ResourceFlow effect of the currently active global conditions, followed by one cash flow for
 * hypership upkeep. The sequence is built lazily, so the world is queried again each time the
 * result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.Main.Empires.Conds;
using Slipways.Main.States;
using Slipways.Main.Things.Connections.Kinds;
using Slipways.Main.Things.Constants;

namespace Slipways.Main.Empires.Flows
{
    public class GlobalFlows : Element<Stock>, IModel, IFlowSource
    {
        const string PropShiplaneUpkeep = "slowship.upkeep.$";


        public IEnumerable<ResourceFlow> GetCurrentFlows()
        {
            return DetermineFlows();
        }

        IEnumerable<ResourceFlow> DetermineFlows()
        {
            foreach (ResourceFlow flow in World.Only<GlobalConditions>().AllActive.SelectMany(cond => cond.GetEffects().OfType<ResourceFlow>()))
            {
                yield return flow;
            }

            // Emitted even when there are no shiplanes, as a zero cash flow.
            yield return ResourceFlow.Cash(-ShiplaneUpkeep(), FlowCategory.ShiplaneUpkeep);
        }

        int ShiplaneUpkeep()
        {
            ConstantRegistry registry = World.Only<ConstantRegistry>();
            int numShiplanes = World.All<Shiplane>().Count();
            float upkeepPerShiplane = registry.Float(PropShiplaneUpkeep);
            // Floors the total, not each lane: 3 shiplanes at 1.5 each give 4.5, floored to 4 and
            // emitted as a -4 cash flow.
            return Mathf.FloorToInt(numShiplanes * upkeepPerShiplane);
        }
    }
}
