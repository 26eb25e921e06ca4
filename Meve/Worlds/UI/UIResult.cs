namespace Meve.Worlds.UI {

	/// <summary>
	/// What a handler (or a UI extension) did with a UI event. Two things are told apart: whether
	/// the handler acted on the event, and whether the event goes on to the next handler.
	/// default(UIResult) is Ignored.
	/// </summary>
	public enum UIResult {
		/// <summary>Not acted on; the event goes on to the next handler.</summary>
		Ignored = 0,
		/// <summary>Acted on and consumed: no later handler gets the event.</summary>
		Handled,
		/// <summary>Acted on, yet the event goes on to the next handler too.</summary>
		HandledButDontStop,
		/// <summary>Not acted on, but no later handler gets the event either.</summary>
		NotHandledPreventFurther,
	}

	public static class UIResults {
		public static bool WasHandled(this UIResult result) =>
			result == UIResult.Handled || result == UIResult.HandledButDontStop;

		public static bool StopsDelivery(this UIResult result) =>
			result == UIResult.Handled || result == UIResult.NotHandledPreventFurther;
	}
}
