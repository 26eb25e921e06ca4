namespace Meve.Worlds.Views {

	using Meve.Worlds.Events;
	using Meve.Worlds.Services;
	using UnityEngine;

	/// <summary>
	/// A part of a view on its game object or below: attached when the view is initialized (or by
	/// View.AttachDynamicComponent), it reaches the world through its parent view; its listeners go
	/// when the view is discarded.
	/// </summary>
	public abstract class ViewComponent : MonoBehaviour, IListenerOwner {
		private View _parentView;

		/// <summary>The view it is attached to, else the nearest view above it.</summary>
		public View ParentView => _parentView ? _parentView : (_parentView = GetComponentInParent<View>());
		public World World => ParentView?.World;
		public ServiceRegistry Services => ParentView?.Services;

		/// <summary>Runs when the component is attached to its view.</summary>
		protected virtual void OnAttach() { }

		internal void Attach(View view) {
			_parentView = view;
			OnAttach();
		}
	}

	/// <summary>
	/// A view component whose view's model is of type T.
	/// </summary>
	public abstract class ViewComponent<T> : ViewComponent {
		public T Target => (T)ParentView?.GenericTarget;
	}
}
