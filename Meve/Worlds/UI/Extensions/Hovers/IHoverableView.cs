namespace Meve.Worlds.UI.Extensions.Hovers {

	/// <summary>
	/// A handler that can be hovered without consuming the pointing: when pointing reaches it, it
	/// is hovered unless it refuses (NotHandledPreventFurther), even if it lets the pointing go on.
	/// </summary>
	public interface IHoverableView : IUIAware {
	}
}
