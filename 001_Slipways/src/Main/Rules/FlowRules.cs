/*
 * Computes the cash a node earns from its export trade routes. FlowsStandardExport adds up the
 * income of each product's export route, picks the planet or structure formula by the node's type,
 * and then scales the total by the node's trade bonus. SingleExportIncome applies the same formula
 * choice to one route, without the bonus. Both formulas start from the base trade constant, adjust
 * it by endpoint levels and the consumer's price multiplier, and subtract a length penalty.
 */
using System.Collections.Generic;
using System.Linq;
using Slipways.General;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Effects;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Routes;
using UnityEngine;
using System;
using Slipways.Main.Scripts.Attributes;

namespace Slipways.Main.Rules
{
	public static class FlowRules
	{
		[Expose]
		public static IEnumerable<ResourceFlow> FlowsStandardExport(INode node)
		{
			if (node.Level < 0)
			{
				// Not built yet.
				yield break;
			}

			var flowCategory = FlowCategory.PlanetTrade;
			System.Func<TradeRoute, int> routeIncome;
			if (node is Planet)
			{
				flowCategory = FlowCategory.PlanetTrade;
				routeIncome = PlanetExportIncome;
			}
			else
			{
				flowCategory = FlowCategory.StructureTrade;
				routeIncome = StructureExportIncome;
			}

			// The bonus is a fraction added to 1. With a bonus of 0.25 and route income totalling
			// 10, the result is ceil(1.25 × 10) = 13.
			var tradeBonusMultiplier = PercentageBonus.GetBonus(node, "trade.multiplier");

			// Get sale value of exports.
			var exportValue = node.Products
				.Select(p => p.ExportRoute)
				.Where(er => er != null)
				.Sum(route => routeIncome(route));

			// Apply multiplier.
			exportValue = Mathf.CeilToInt((1 + tradeBonusMultiplier) * exportValue);

			// Provide the flow.
			if (exportValue > 0)
			{
				// A zero total yields nothing rather than a zero-value flow. This includes a node
				// with no export routes.
				yield return ResourceFlow.Cash(exportValue, flowCategory);
			}
		}

		public static int SingleExportIncome(TradeRoute route)
		{
			System.Func<TradeRoute, int> routeIncome;
			if (route.Producer is Planet)
			{
				routeIncome = PlanetExportIncome;
			}
			else
			{
				routeIncome = StructureExportIncome;
			}

			return routeIncome(route);
		}

		private static readonly IEnumerable<ResourceFlow> NoFlow = Enumerable.Empty<ResourceFlow>();
		private static readonly float[] ExportMultiplierByLevel = {-0.25f, 0.0f, 0.1f, 0.2f, 0.4f};
		public const string BaseTradeConstant = "trade.base_value";

		private static int PlanetExportIncome(TradeRoute exportRoute)
		{
			var BaseTrade = G.Constants.Float(BaseTradeConstant);

			var producer = exportRoute.Producer;
			var consumer = exportRoute.Consumer;
			if (producer == null || consumer == null) 
			{
				return 0;
			}
			
			float productionMultiplier = 1.0f;
			// Each endpoint's level shifts the multiplier. A level-2 producer selling to a level-1
			// consumer gives 1 + 0.1 + 0.0 = 1.1, so a base value of 10 at price multiplier 1
			// floors to 11 before the length penalty.
			productionMultiplier += ExportMultiplierByLevel[producer.Level] + ExportMultiplierByLevel[consumer.Level];
			
			float priceMultiplier = consumer.PriceMultiplier;

			return ApplyRouteLengthPenalty(Mathf.FloorToInt(BaseTrade * productionMultiplier * priceMultiplier),
				exportRoute);
		}
		
		private static int StructureExportIncome(TradeRoute exportRoute)
		{
			var BaseTrade = G.Constants.Float(BaseTradeConstant);
			var consumer = exportRoute.Consumer;

			float productionMultiplier = 1.0f;
			// Only the consumer's level counts here, unlike the planet formula.
			productionMultiplier += ExportMultiplierByLevel[consumer.Level];
			
			float priceMultiplier = consumer.PriceMultiplier;

			return ApplyRouteLengthPenalty(Mathf.FloorToInt(BaseTrade * productionMultiplier * priceMultiplier), 
				exportRoute);
		}

		private static int ApplyRouteLengthPenalty(int baseValue, TradeRoute exportRoute)
		{
			// Don't penalise neighbour trade, but every step above is -1 income.
			int penalty = Math.Max(0, exportRoute.Steps.Count - 2);
			// A route of 5 steps loses 3. The result is clamped at zero, so a long route never
			// gives negative income.
			return Math.Max(0, baseValue - penalty);
		}

	}
}
