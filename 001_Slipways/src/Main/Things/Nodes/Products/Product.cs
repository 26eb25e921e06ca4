/*
 * Models one resource a node offers, either real or a placeholder for a willing exporter, together
 * with the route offers attached to it. ChangeOffers reconciles its RouteOffer elements with a new
 * set of possible routes. It also clears offers from sibling products that carry the same
 * resource, refreshes stale paths and fires RouteOffersChanged. Exporting the product drops its
 * offers, and a grabber view stays alive only while offers exist.
 */
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Timing;
using Slipways.General.Lists;
using Slipways.Main.Empires;
using Slipways.Main.Things.Routes;
using Slipways.Main.Things.Routes.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.Things.Nodes.Products
{
	public class Product : Element<INode>
	{
		/// <summary>
		/// Compares products by resource alone, so products of different producers that carry the
		/// same resource count as equal.
		/// </summary>
		public static readonly EqualityComparer<Product> SameResource = new SameResourceComparer();

		/// <summary>
		/// Grabber view shown while offers exist; SpawnOrDestroyOfferView creates and discards it.
		/// </summary>
		private VProductGrabber _grabberView;

		public INode Producer => ParentModel;

		/// <summary>
		/// The resource this product offers.
		/// </summary>
		[Saved]
		public Resource Resource { get; private set; }

		/// <summary>
		/// Whether this product actually exists, or is a dummy product that indicates a serious actor
		/// (like a market) is willing to produce the resource for export.
		/// </summary>
		[Saved]
		public bool IsReal { get; private set; }

		/// <summary>
		/// A tag identifying what node or mechanism is offering this product.
		/// </summary>
		[Saved]
		public string SourceTag { get; private set; }

		public TradeRoute ExportRoute => RelatedValue(TradeRoute.Relations.ExportedVia).Get();

		/// <summary>
		/// Available means real and not yet exported.
		/// </summary>
		public bool IsAvailable => IsReal && ExportRoute == null;

		public IEnumerable<RouteOffer> Offers => Elements<RouteOffer>();

		private Product()
		{
			// This constructor should only be called through reflection.
		}

		public Product(Resource resource, string sourceTag, bool real)
		{
			Resource = resource;
			SourceTag = sourceTag;
			IsReal = real;
		}

		protected override void OnInitialize()
		{
			ListenTo(TradeRoute.Relations.ExportedVia.Events.Changed, ReactToExportChange, this);
			ListenTo(Model.Events.AfterChanged, () => Producer.TriggerChange(), this); // UI refresh.
		}

		public void UpdateSourceTag(string newTag)
		{
			SourceTag = newTag;
		}

		private void ReactToExportChange()
		{
			// Runs whenever the ExportedVia relation changes; offers are cleared only once the
			// product is no longer available and still holds some.
			if (!IsAvailable && HasElement<RouteOffer>())
			{
				// The product just got exported, so discard all route offers that listed this product.
				ChangeOffers(Enumerable.Empty<PossibleRoute>());
			}
			TriggerChange();
		}

		public void ChangeOffers(IEnumerable<PossibleRoute> routes)
		{
			var oldOffers = Elements<RouteOffer>().ToList();

			// Offers are matched to routes by route equality. Routes with no matching offer gain a
			// new RouteOffer, and offers with no matching route are discarded. The returned flag
			// decides whether the events below fire.
			bool mayHaveExtraRoutes = ListSync.Sync(oldOffers, routes,
				(offer, route) => offer.Route.Equals(route),
				route => AddElement(new RouteOffer(route)),
				offer => offer.Discard());

			// When this product ends up with offers, other products of the same producer with the
			// same resource lose theirs, so offers for one resource sit on one product at a time.
			if (mayHaveExtraRoutes && HasElement<RouteOffer>())
			{
				foreach (var otherProduct in Producer.Products)
				{
					if (otherProduct != this && otherProduct.Resource == Resource && otherProduct.HasElement<RouteOffer>())
					{
						otherProduct.ChangeOffers(Enumerable.Empty<PossibleRoute>());
					}
				}
			}

			// Checks each previously held offer's path against current reachability. Where they
			// differ, it swaps in a route with the actual path, which also counts as a change.
			foreach (var offer in oldOffers)
			{
				var actualPath = World.Only<Reachability>().PathBetween(offer.Route.Producer, offer.Route.consumer);
				if (!actualPath.SequenceEqual(offer.Route.path))
				{
					var route = offer.Route.ReplacePath(actualPath);
					offer.ReplaceRoute(route);
					mayHaveExtraRoutes = true;
				}
			}

			if (mayHaveExtraRoutes)
			{
				Trigger(Events.RouteOffersChanged, this);
				Producer.Trigger(Events.RouteOffersChanged, this);
			}

			// The view check is scheduled through EofService and also runs immediately.
			Services.Get<EofService>().Schedule(SpawnOrDestroyOfferView, 90, this);
			SpawnOrDestroyOfferView();
			TriggerChange();  // This is for UI.
		}

		/// <summary>
		/// Keeps one grabber view while any RouteOffer exists and none otherwise.
		/// </summary>
		private void SpawnOrDestroyOfferView()
		{
			if (_grabberView == null && HasElement<RouteOffer>())
			{
				_grabberView = Services.Get<Meve.Worlds.Views.ViewSystem>().SpawnView<VProductGrabber>(this);
			}
			else if (_grabberView != null && !HasElement<RouteOffer>())
			{
				_grabberView.Discard();
				_grabberView = null;
			}
		}

		public override string ToString()
		{
			string result = $"{Producer}/{ID}[{Resource}/{ExportRoute}]";
			if (SourceTag != null)
			{
				result += " {" + SourceTag + "}";
			}
			return result;
		}

		public class SameResourceComparer : EqualityComparer<Product>
		{
			public override bool Equals(Product x, Product y)
			{
				if (x is null && y is null)
				{
					return true;
				}
				if (x is null || y is null)
				{
					return false;
				}
				return x.Resource == y.Resource;
			}

			public override int GetHashCode(Product p)
			{
				return p.Resource.GetHashCode();
			}
		}

		public static class Events
		{
			public static readonly Event<Product> RouteOffersChanged = new Event<Product>(nameof(RouteOffersChanged));
		}
	}
}
