/*
 * Defines a rich enum of node decoration kinds, each holding a factory that spawns its view
 * through the ViewSystem. SyncChrome reconciles a node's live chrome views with a list of
 * description dictionaries. Each dictionary's "type" entry picks the kind: an existing view is
 * updated from it, and a missing one is created and initialised from it. Any kind not named in the
 * list has its view discarded and removed from the map.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using System;
using System.Collections.Generic;

namespace Slipways.Main.Things.Nodes.Views.Chromes
{
	public class NodeChrome : Meve.Enums.RichEnum
	{
		public static readonly NodeChrome DirectionDisc = new NodeChrome("DirectionDisc", (views, node) =>
		{
			return views.SpawnView<VDirectionDisc>(node);
		});

		public static readonly NodeChrome SpacetimeWarping = new NodeChrome("SpacetimeWarping", (views, node) =>
		{
			return views.SpawnView<VSpacetimeWarping>(node);
		});

		public static readonly NodeChrome Text = new NodeChrome("Text", (views, model) =>
		{
			return views.SpawnView<VTextChrome>(model);
		});

		public static readonly NodeChrome InfluenceLines = new NodeChrome("InfluenceLines", (views, model) =>
		{
			return views.SpawnView<VInfluencesChrome>(model);
		});

		/// <summary>
		/// The view is spawned by the kind's factory before being initialised, so its settings are
		/// applied to an existing view.
		/// </summary>
		public IChromeView CreateView(ViewSystem views, IModel model, IDictionary<object, object> dict)
		{
			var view = _factory(views, model);
			view.InitializeChromeFrom(dict);
			return view;
		}
		
		public static void SyncChrome(ViewSystem views, IModel model, Dictionary<NodeChrome, IChromeView> existingViews, IEnumerable<IDictionary<object, object>> expected)
		{
			// Starts as a copy of every current kind, and each kind met in expected is struck off,
			// so whatever remains after the loop gets discarded.
			var unaccountedViews = new List<NodeChrome>(existingViews.Keys);
			foreach(var useDict in expected)
			{
				// The "type" entry must hold a NodeChrome or the cast throws. If a type appears
				// twice, the second dictionary updates the view created by the first.
				var nodeChrome = (NodeChrome)useDict["type"];
				unaccountedViews.Remove(nodeChrome);
				existingViews.TryGetValue(nodeChrome, out var chromeView);
				if(chromeView != null)
				{
					chromeView.UpdateChromeFrom(useDict);
				}
				else
				{
					var newChromeView = nodeChrome.CreateView(views, model, useDict);
					existingViews[nodeChrome] = newChromeView;
				}
			}
			foreach(var unaccounted in unaccountedViews)
			{
				existingViews[unaccounted].Discard(false);
				existingViews.Remove(unaccounted);
			}
		}

		protected NodeChrome(string enumName, Func<ViewSystem, IModel, IChromeView> factory) : base(enumName)
		{
			_factory = factory;
		}

		private Func<ViewSystem, IModel, IChromeView> _factory;
	}
}
