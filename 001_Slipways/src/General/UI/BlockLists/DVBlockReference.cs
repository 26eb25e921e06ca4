/*
 * Tags a spawned GameObject with the block that produced it.
 */
using UnityEngine;

namespace Slipways.General.UI.BlockLists;

public class DVBlockReference : MonoBehaviour
{
	public IUIBlock sourceBlock;
}
