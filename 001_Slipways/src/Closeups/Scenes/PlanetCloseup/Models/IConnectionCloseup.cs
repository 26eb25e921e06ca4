using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Closeups.Scenes.PlanetCloseup.Models
{
	public interface IConnectionCloseup : IModel
	{
		INode Origin { get; }
		IConnection Connection { get; }
		/// <summary>
		/// How often ships are sent along this connection.
		/// </summary>
		float ShipFrequency { get; }
		
		/// <summary>
		/// Only meaningful for bidirectional connections: Should the connection be seeing double traffic? (Both
		/// directions on the same "line" at the same time?) Mainly affects just the debug header.
		/// </summary>
		bool WantsDoubleTrafficIfBidirectional { get; }
		
		/// <summary>
		/// Outbound gives the travel direction; prewarmed ships start mid-route.
		/// </summary>
		void GuideShip(CloseupShip ship, bool outbound, bool prewarmed);
		Transform Transform { get; }
		Vector3 Position { get; }
		Quaternion Rotation { get; }
		Vector3 WorldspaceDirection { get; }
		void SetupView(View view);
	}
}
