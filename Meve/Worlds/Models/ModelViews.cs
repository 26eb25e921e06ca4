namespace Meve.Worlds.Models {

	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Views;

	public partial interface IModel {
		View MainView { get; }

		T View<T>() where T : class;
	}

	/// <summary>
	/// The views bound to a model. Its main view is the one bound as main, else the first one
	/// bound.
	/// </summary>
	public abstract partial class Model {
		private readonly List<View> _views = new List<View>();
		private View _mainView;

		public View MainView => _mainView ? _mainView : AllViews.FirstOrDefault();

		/// <summary>The live views of the model, in the order they were bound.</summary>
		public IEnumerable<View> AllViews => _views.Where(v => v).ToArray();

		public T View<T>() where T : class => AllViews.OfType<T>().FirstOrDefault();

		internal void AddView(View view, bool isMain) {
			if (!_views.Contains(view))
				_views.Add(view);
			if (isMain)
				_mainView = view;
		}

		internal void RemoveView(View view) {
			_views.Remove(view);
			if (ReferenceEquals(_mainView, view))
				_mainView = null;
		}
	}
}
