/*
 * Describes a fixed circular highlight on the map: a center, a radius and a marker type, which the
 * spawned VAreaMarker view reads when it mounts. The marker cannot be repositioned. It can carry
 * chrome views, and SetChrome keeps them in step with a list of status entries.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Nodes.Views.Chromes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Markers
{
	[Transient][SpawnsView(typeof(VAreaMarker))]
	public class AreaMarker : Model, IPositionedModel
	{
		/// <summary>
		/// Holds the chrome views currently shown, keyed by chrome kind; SetChrome hands it to
		/// NodeChrome.SyncChrome to update.
		/// </summary>
		private Dictionary<NodeChrome, IChromeView> _chrome = new Dictionary<NodeChrome, IChromeView>();

		public Vector2 Center { get; }
		public float Radius { get; }
		public string MarkerType { get; }

		/// <summary>
		/// VAreaMarker passes the type on to HVCircleMarker as its material key.
		/// </summary>
		public AreaMarker(Vector2 center, float radius, string type = "dashed_outline")
		{
			Center = center;
			Radius = radius;
			MarkerType = type;
		}

		public Vector2 Position => Center;

		public void MoveTo(Vector2 newPosition)
		{
			throw new NotSupportedException("Area markers can't be moved.");
		}

		public void SetChrome(IList chrome)
		{
			// Entries that are not dictionaries are dropped before syncing.
			var status = chrome.OfType<IDictionary<object, object>>().ToList();
			NodeChrome.SyncChrome(Services.Get<Meve.Worlds.Views.ViewSystem>(), this, _chrome, status);
		}
	}
}
