/*
 * A guide produces a ShipGuidance for a ship's rigidbody on each Update call, given a weight.
 */
using UnityEngine;

namespace Slipways.Closeups.Guiding
{
	public interface IShipGuide
	{
		ShipGuidance Update(Rigidbody ship, float weight);
	}
}
