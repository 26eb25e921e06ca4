/*
 * Looks up an icon sprite by exact name in a serialized list; First throws when no assignment
 * matches.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlockIcons : MonoBehaviour
	{
		public Sprite Get(string name)
		{
			return assignments.First(a => a.name == name).icon;
		}

		public Assignment[] assignments = null;
		
		[Serializable]
		public class Assignment
		{
			public string name;
			public Sprite icon;
		}
	}
}
