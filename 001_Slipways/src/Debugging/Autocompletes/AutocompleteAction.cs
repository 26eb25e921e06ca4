/*
 * Pairs a lowercased label with a callback, built either directly or from a scripted dictionary
 * whose action is resolved to a delegate and guard-wrapped.
 */
using System;
using System.Collections.Generic;
using Slipways.General;

namespace Slipways.Debugging.Autocompletes
{
	public struct AutocompleteAction
	{
		public string Text { get; }
		public Action Action { get; }

		public AutocompleteAction(string text, Action action)
		{
			Text = text.ToLowerInvariant();
			Action = action;
		}

		public static AutocompleteAction From(IDictionary<object, object> dict) => new AutocompleteAction(
			(string) dict["text"],
			G.Scripting.WrapWithGuard(G.Scripting.ResolveToDelegate<Action>(dict["action"])));
	}
}
