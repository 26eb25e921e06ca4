/*
 * Holds one resource type loaded from the Resources sheet, with fixed-ID accessors for the core
 * resources. When a product meets a consumer, GenerateRoutes produces candidate routes from the
 * resource's optional script rule, or else from the consumer's needs. The producer industry's
 * tweak rule can then rewrite or drop each route. ParseSpecString turns compact text such as "2P$"
 * into a sequence of resources.
 */
using Slipways.General.GameData;
using Slipways.Main.Rules;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Routes;
using Slipways.Main.Scripts;
using Meve.Worlds.Services;
using Dorsadex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Slipways.General.Localizations;

namespace Slipways.Main.Things.Nodes.Products {
	
	public class Resource : StackedDataDriven<Resource> {

		public class RuleAccess {

			[OptionalRule]
			public Func<Product, INode, IConnection[], IEnumerable<PossibleRoute>> generateRoutes;

			[OptionalRule]
			public Action<TradeRoute> connectRoute;
			
		}

		public static string SheetName {
			get {
				return "Resources";
			}
		}

		/// <summary>
		/// Looks up the scripting service once and returns a per-row reader. Each row's "Rules"
		/// cell is compiled into a RuleAccess, whose optional fields stay null when the sheet
		/// leaves them out.
		/// </summary>
		public static Func<IDataRow, Resource> CreateRowReader(ServiceRegistry services) {

			var scripting = services.Get<ScriptingService>();
			return row => {
				var rule = RuleSet.FromSpreadsheetCell(scripting, row, "Rules", null);
				return new Resource(row.String("ID")) {
					DisplayName = row.String("Name"),
					TextColor = row.Color("Text Color"),
					Suffix = row.String("Suffix"),
					IsExportable = row.Bool("Exportable"),
					IsManuallyRouted = row.Bool("Manually Routed"),
					IsComplex = row.Bool("Complex"),
					Rules = rule.SetupAccess(new RuleAccess())
				};
			};
		}

		public static Resource People {
			get {
				return All["P"];
			}
		}

		public static Resource Cash {
			get {
				return All["$"];
			}
		}

		public static Resource Science {
			get {
				return All["S"];
			}
		}

		public static Resource Happiness {
			get {
				return All["H"];
			}
		}

		public static Resource PoliticalPower {
			get {
				return All["V"];
			}
		}

		public static Resource Crystals {
			get {
				return All["C"];
			}
		}

		public static Resource Unknown {
			get {
				return All["?"];
			}
		}

		private string DisplayName {
			get;
			set;
		}

		public Color TextColor {
			get;
			private set;
		}

		public string Suffix {
			get;
			private set;
		}

		public bool IsExportable {
			get;
			private set;
		}

		public bool IsManuallyRouted {
			get;
			private set;
		}

		public bool IsComplex {
			get;
			private set;
		}

		public override string LName => Localization.L($"resource.{ID}", DisplayName);
		public string LDescription => Localization.L($"resource.{ID}.desc", null);
		public string Icon => $"res_{ID.ToLowerInvariant()}";
		public string SpriteText => $"<sprite name=\"{Icon}\">";
		/// <summary>
		/// The resource's place in the order the Resources sheets listed them.
		/// </summary>
		public int Ordinal => AllList.ToList().IndexOf(this);

		private RuleAccess Rules {
			get;
			set;
		}

		private Resource(string id) : base(id) {}

		/// <summary>
		/// Routes are produced lazily, so neither rule runs until the caller enumerates. The
		/// industry lookup uses ?., so a producer with no industry skips tweaking.
		/// </summary>
		public IEnumerable<PossibleRoute> GenerateRoutes(Product product, INode consumer, IConnection[] path) {

			var routes = Rules.generateRoutes != null
				? Rules.generateRoutes(product, consumer, path)
				: StandardRouteMatching(product, consumer, path);

			var tweakRule = product.Producer.Industry?.Kind.Rules.tweakOutgoingRoutes;
			if(tweakRule != null) {
				routes = TweakRoutes(routes, tweakRule);
			}

			return routes;

		}

		public static IEnumerable<PossibleRoute> StandardRouteMatching(Product product, INode consumer, IConnection[] path) {
			return consumer.Needs
				.Where(need => need.Wants(product.Resource))
				.Select(need => PossibleRoute.ForNeed(product, need, path));
		}

		/// <summary>
		/// A rule result of null drops that route; any other result replaces it.
		/// </summary>
		private static IEnumerable<PossibleRoute> TweakRoutes(IEnumerable<PossibleRoute> routes, Func<PossibleRoute, PossibleRoute?> tweakRule) {
			foreach(var route in routes) {
				var tweaked = tweakRule(route);
				if(tweaked != null) {
					yield return tweaked.Value;
				}
			}
		}

		public void WhenRouteConnected(TradeRoute route) {
			Rules.connectRoute?.Invoke(route);
		}

		private static readonly Regex RResourceSpecToken = new Regex(@"\d+|[A-Z$?][a-z]*");

		/// <summary>
		/// Tokens are either digit runs or one uppercase letter, '$' or '?' followed by lowercase
		/// letters; other characters are skipped. A number repeats only the next resource, then
		/// resets to 1. For example, "2P$" yields P, P, $, and "0P" yields nothing. Because the
		/// method is an iterator, an unknown resource throws ArgumentException only during
		/// enumeration.
		/// </summary>
		public static IEnumerable<Resource> ParseSpecString(string spec) {

			var repeat = 1;

			foreach(Match match in RResourceSpecToken.Matches(spec)) {

				var m = match.Value;

				if(char.IsDigit(m[0])) {
					repeat = int.Parse(m);
					continue;
				}

				Resource res;
				try {
					res = All[m];
				} catch(KeyNotFoundException) {
					throw new ArgumentException($"Malformed resource list spec: '{spec}' - unknown resource '{m}'.");
				}

				for(var i = 0; i < repeat; i++) {
					yield return res;
				}

				repeat = 1;

			}

		}

	}

}
