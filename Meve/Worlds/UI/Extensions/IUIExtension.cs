namespace Meve.Worlds.UI.Extensions {

	using Meve.Worlds.UI.Events;

	/// <summary>
	/// An element of the UI system that watches and steers deliveries. BeforeDelivery can stop an
	/// event before any handler sees it; BeforeHandlingBy answers in the handler's place (the
	/// handler is not asked) when it returns anything but Ignored, and NotHandledPreventFurther for a
	/// key keeps only that handler out; AfterHandlingBy replaces the
	/// handler's result when it returns anything but Ignored; AfterDelivery sees (and may change)
	/// how the delivery went. An extension that handles events itself (Handle) is asked after the
	/// handlers the sources offer.
	/// </summary>
	public interface IUIExtension : IUIAware {
		UIResult IUIAware.Handle(UIEvent evt) => UIResult.Ignored;
		UIResult BeforeDelivery(UIEvent evt);
		UIResult BeforeHandlingBy(IUIAware handler, UIEvent evt);
		UIResult AfterHandlingBy(IUIAware handler, UIEvent evt);
		UIEventDelivery AfterDelivery(UIEventDelivery delivery);
	}
}
