namespace Meve.Worlds.UI {

	using Meve.Worlds.UI.Events;

	/// <summary>
	/// Something that UI events can be delivered to.
	/// </summary>
	public interface IUIAware {
		UIResult Handle(UIEvent evt);
	}
}
