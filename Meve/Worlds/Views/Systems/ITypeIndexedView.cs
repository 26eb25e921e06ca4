namespace Meve.Worlds.Views.Systems {

	/// <summary>
	/// Marks a headless view that is found by its type (ViewSystem.HeadlessViews&lt;T&gt;()), e.g.
	/// to keep only one of its kind open.
	/// </summary>
	public interface ITypeIndexedView {
	}
}
