/*
 * Models one demand of a node and decides which resources may fill it. A Need is created from a
 * NeedSpec and keeps the resource it asks for, which is null for a special need. It learns whether
 * it is met from the trade routes related to it. Wants combines the node's industry rules,
 * unlocked conflations and the node's other needs to accept or refuse a resource. NeedSpec parses
 * compact spec strings into a sequence of specs, and Spawn turns each spec into a need.
 */
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Routes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Needs
{
	public class Need : Element<INode>
	{
		public INode Consumer => ParentModel;

		[Saved]
		public Resource AskingFor { get; private set; }

		private Need()
		{
			// This constructor should only be called through reflection.
		}

		public Need(NeedSpec spec)
		{
			AskingFor = spec.Resource;
		}

		/// <summary>
		/// Trade routes linked to this need through the FulfilledVia relation; the need counts as
		/// met as soon as one exists.
		/// </summary>
		public IList<TradeRoute> ImportRoutes => RelatedList(TradeRoute.Relations.FulfilledVia);

		public int ImportCount => ImportRoutes.Count;

		public bool IsMet => ImportRoutes.Any();

		/// <summary>
		/// When there are several routes, only the first one's resource is reported.
		/// </summary>
		public Resource MetWith => ImportRoutes.FirstOrDefault()?.Resource;

		/// <summary>
		/// Prefers the resource actually delivered, then the one asked for, then the "res_?"
		/// placeholder that special needs end up with.
		/// </summary>
		public string Icon
		{
			get
			{
				if (MetWith != null)
				{
					return MetWith.Icon;
				}
				if (AskingFor != null)
				{
					return AskingFor.Icon;
				}
				return "res_?";
			}
		}

		public bool Wants(Resource resource)
		{
			// An industry with a wantNormal rule gets the first say; if it answers null, the
			// checks below decide.
			if (ParentModel.Industry?.Kind.Rules.wantNormal != null)
			{
				var wantsViaIndustry = ParentModel.Industry.WantsResourceForNormalNeed(this, resource);
				if (wantsViaIndustry != null)
				{
					return wantsViaIndustry.Value;
				}
			}
			// When unmet, an exact match is always wanted. Another resource is wanted only if the
			// conflate.{resource}.{asked} unlock is set and no other need of the node asks for
			// that resource directly while unmet or met with it. For example, a need for B offered
			// A is wanted only if conflate.A.B is unlocked and no sibling need for A is open.
			if (AskingFor != null)
			{
				if (MetWith != null)
				{
					// Once met, the need never takes a resource other than the one it is already
					// met with.
					if (MetWith != resource)
					{
						return false;
					}
					else
					{
						return
							// If this can be met with AskingFor, behave exactly as if it were a need for AskingFor (but the producing Products may differ).
							// If this can't be met with AskingFor then...
							MetWith == AskingFor ||
							// If city conflation is not enabled, or there are other needs for MetWith directly (or as already-made conflations), act normally.
							!G.Unlocks.IsUnlocked($"conflate.{resource.ID}.{AskingFor.ID}") ||
							!ParentModel.Needs.Any(n => n.AskingFor == resource && (n.MetWith == null || n.MetWith == resource));
					}
				}
				else if (AskingFor == resource)
				{
					return true;
				}
				else return G.Unlocks.IsUnlocked($"conflate.{resource.ID}.{AskingFor.ID}") &&
					!ParentModel.Needs.Any(n => n.AskingFor == resource && (n.MetWith == null || n.MetWith == resource));
			}
			// A special need has no AskingFor, so the consumer's industry makes the choice.
			return Consumer.Industry.WantsResourceForSpecialNeed(this, resource);
		}

		/// <summary>
		/// A null spec never matches, while a special spec matches a special need because both
		/// resources are null.
		/// </summary>
		public bool MatchesSpec(NeedSpec spec)
		{
			if (spec == null)
			{
				return false;
			}
			return spec.Resource == AskingFor;
		}

		public override string ToString()
		{
			string baseString = $"{Consumer}/{ID} [{AskingFor?.ID}] ";
			foreach (var route in ImportRoutes)
			{
				baseString += $"<= [{route.Producer.LHeaderName}:{route.Resource.ID}] ";
			}
			return baseString;
		}

		private void TriggerConsumerChange()
		{
			Consumer.TriggerChange();
		}
	}

	[Serializable]
	public class NeedSpec
	{
		/// <summary>
		/// The three patterns tokenize a spec string: a leading count, a resource ID made of one
		/// capital or '$' followed by lowercase letters, and '?' for a special need.
		/// </summary>
		public static readonly Regex RRepeatCount = new Regex(@"^\d+");
		public static readonly Regex RSpecificResource = new Regex(@"^[A-Z$][a-z]*");
		public static readonly Regex RSpecialNeed = new Regex(@"\?");

		[JsonProperty]
		public Resource Resource { get; private set; }

		private NeedSpec()
		{
			// This constructor should only be called through reflection.
		}

		private NeedSpec(Resource resource)
		{
			Resource = resource;
		}

		public static NeedSpec Simple(Resource resource)
		{
			return new NeedSpec(resource);
		}

		public static NeedSpec Special()
		{
			return new NeedSpec(null);
		}

		public string Icon
		{
			get
			{
				return Resource == null ? "res_?" : Resource.Icon;
			}
		}

		public bool IsSimple => Resource != null;

		public Need Spawn()
		{
			return new Need(this);
		}

		/// <summary>
		/// Evaluated lazily, so a malformed string throws ArgumentException only when enumeration
		/// reaches the bad token. A count applies to the next token only: "3Ab?" yields three
		/// simple specs for Ab followed by one special spec. A count with nothing after it yields
		/// nothing.
		/// </summary>
		public static IEnumerable<NeedSpec> ParseSpecString(string originalInput)
		{
			int repeats = 1;
			string input = originalInput.Trim();
			while (input != "")
			{
				var match = RRepeatCount.Match(input);
				if (match.Success)
				{
					repeats = int.Parse(match.Value);
					input = input.Substring(match.Length);
					continue;
				}
				match = RSpecificResource.Match(input);
				Func<NeedSpec> factory;
				if (match.Success)
				{
					var r = StackedDataDriven<Resource>.All[match.Value];
					factory = () => Simple(r);
				}
				else
				{
					match = RSpecialNeed.Match(input);
					if (match.Success)
					{
						factory = () => Special();
					}
					else
					{
						throw new ArgumentException("Malformed need specification: '" + originalInput + "'.");
					}
				}
				for (int i = 0; i < repeats; i++)
				{
					yield return factory();
				}
				// Resetting the count keeps it from carrying past the token it preceded.
				repeats = 1;
				input = input.Substring(match.Length);
			}
		}

		public override string ToString()
		{
			return "NeedSpec:" + Resource?.ID;
		}
	}
}
