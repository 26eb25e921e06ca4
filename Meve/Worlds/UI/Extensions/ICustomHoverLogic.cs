namespace Meve.Worlds.UI.Extensions {

	using System.Collections.Generic;

	/// <summary>
	/// An element of the UI system that may choose the candidates for hovering in place of the
	/// handlers under the pointer; null leaves the choice to the pointer.
	/// </summary>
	public interface ICustomHoverLogic {
		IEnumerable<IUIAware> HoverCandidates(bool mouseMoved, IUIAware lastPointedTo, IReadOnlyCollection<IUIAware> mouseStack);
	}
}
