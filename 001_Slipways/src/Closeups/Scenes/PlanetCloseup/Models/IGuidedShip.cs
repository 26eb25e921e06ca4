/*
 * Model contract for a ship that carries a guide and ship parameters and can set up a given view.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Closeups.Guiding;

namespace Slipways.Closeups.Scenes.PlanetCloseup.Models
{
	public interface IGuidedShip : IModel
	{
		void SetupView(View view);
		IShipGuide Guide { get; }
		ShipParameters ShipParameters { get; }
	}
}
