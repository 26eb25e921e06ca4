/*
 * Node effect holding a permission rule. CheckAll combines all such rules found in a node's
 * qualities, and every instance shares one fixed hash.
 */
using System;
using System.Linq;
using Slipways.General;
using Slipways.General.Permissions;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects
{
	public class FinalUpgradeRule : INodeEffect
	{
		private static readonly int Hash = "fupgrade".GetHashCode ();

		private Func<INode, Permission> _rule;

		public FinalUpgradeRule (Func<INode, Permission> rule) {
			_rule = rule;
		}

		public static FinalUpgradeRule Calling (Func<INode, Permission> rule)
			=> new FinalUpgradeRule (rule);

		public static Permission CheckAll (INode node) {
			// Any rule that allows returns Yes at once. Otherwise the denials accumulate, and a
			// node with no rules gets a denial with no reason.
			var deniedReasons = Permission.NoWithNoReason ();

			foreach (var effect in node.GetQualities ().SelectMany (q => q.GetEffects (node)).OfType <FinalUpgradeRule> ()) {
				var check = effect.Check (node);
				if (!check.Allowed)
					deniedReasons = deniedReasons.CombineWith (check);
				else
					return Permission.Yes ();
			}

			return deniedReasons;
		}

		private Permission Check (INode node)
			=> G.Scripting.RunGuarded (() => _rule (node));

		public string ShortText => null;
		public int EffectHash => Hash;
	}
}
