/*
 * Node effect that rewrites a keyed value through an editor delegate. Its hash comes from its ID
 * alone.
 */
using System.Linq;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects
{
	public class ValueChange : INodeEffect
	{
		public delegate object EditorFn (INode node, object originalValue);

		public string ID { get; }
		public int Priority { get; }
		public string ValueKey { get; }
		public EditorFn EditRule { get; }

		ValueChange (string id, string key, EditorFn editRule, int priority = 500) {
			ID = id;
			ValueKey = key;
			EditRule = editRule;
			Priority = priority;
		}

		public static ValueChange With (string id, string key, EditorFn replacement)
			=> new ValueChange (id, key, replacement);

		public static object ResolveValue (INode node, string key, object defaultValue) {
			// Matching changes run in ascending priority, starting from defaultValue, and each one
			// receives the previous result. With none, the default comes back unchanged. The With
			// factory always uses priority 500.
			var replacement = node.GetCachedEffects ()
				.OfType <ValueChange> ()
				.Where (vc => vc.ValueKey == key)
				.OrderBy (vc => vc.Priority)
				.Aggregate (defaultValue, (prev, vc) => vc.EditRule (node, prev));

			return replacement;
		}

		public string ShortText => null;
		public int EffectHash => ID.GetHashCode ();
	}
}
