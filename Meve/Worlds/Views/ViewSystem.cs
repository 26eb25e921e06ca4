namespace Meve.Worlds.Views {

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Meve.Async;
	using Meve.Worlds.Attributes;
	using Meve.Worlds.Elements;
	using Meve.Worlds.Events;
	using Meve.Worlds.Models;
	using Meve.Worlds.Services;
	using UnityEngine;

	/// <summary>
	/// Makes, binds, mounts and discards a scene's views. A model whose class carries
	/// [SpawnsView(typeof(V))] gets a V when it joins the world, and its views are discarded when
	/// it is. A view is made from its prefab ([UsesPrefab], else the one named after its class,
	/// loaded through the engine's Resources) or, with [NoPrefab], on a new game object; new views
	/// start under the view system's own object (DefaultViewContainer). Register the world before
	/// the view system: it listens to the world's models.
	/// </summary>
	public class ViewSystem : MonoBehaviourService {
		// Views appear before other listeners hear that a model is ready.
		private const int SpawnPriority = EventSystem.DefaultPriority + 1000;

		private readonly List<HeadlessView> _headless = new List<HeadlessView>();
		private int _lastId;

		public World World { get; private set; }
		public Transform DefaultViewContainer => transform;

		public override void OnInitialize() {
			World = Services.Get<World>();
			World.EventSystem.ListenTo(EventSelector.AllThings(), Model.Events.AfterFullyInitialized, this, SpawnDeclaredViews, SpawnPriority);
			World.EventSystem.ListenTo(EventSelector.AllThings(), Model.Events.AfterDiscarded, this, DiscardViewsOf);
			foreach (var model in World.All().OfType<Model>().Where(m => m.IsFullyInitialized && !m.WasDiscarded))
				SpawnDeclaredViews(model, existing: true);
		}

		#region Spawning and binding

		/// <summary>
		/// Makes a view of the model, binds it (as the model's main view when isMain) and, when
		/// mount, mounts it under container or else the host the view determines.
		/// </summary>
		public T SpawnView<T>(IModel model, bool isMain = false, bool mount = true, Transform container = null, string prefabName = null) where T : View
			=> (T)SpawnView(model, typeof(T), isMain, mount, container, prefabName);

		public View SpawnView(IModel model, Type viewType, bool isMain = false, bool mount = true, Transform container = null, string prefabName = null) {
			var view = Create(viewType, prefabName);
			Bind(view, model, isMain, mount, container, inPlace: false);
			return view;
		}

		/// <summary>
		/// Makes a headless view, binds it and mounts it under parent or else the host the view
		/// determines.
		/// </summary>
		public T SpawnHeadless<T>(Transform parent = null, string prefabName = null) where T : HeadlessView {
			var view = (T)Create(typeof(T), prefabName);
			Bind(view, null, false, true, parent, inPlace: false);
			return view;
		}

		/// <summary>
		/// Binds a view that already exists (found in the scene, part of another view's prefab or
		/// from a pool) to a model. inPlace mounts it without moving it.
		/// </summary>
		public void BindView(IModel model, View view, bool isMain = false, bool mount = true, bool inPlace = false) {
			Bind(view, model, isMain, mount, null, inPlace);
		}

		/// <summary>
		/// Binds a headless view that already exists.
		/// </summary>
		public void BindHeadless(HeadlessView view, bool mount = true) {
			Bind(view, null, false, mount, null, inPlace: false);
		}

		/// <summary>
		/// The live headless views of a type, in the order they were bound.
		/// </summary>
		public IEnumerable<T> HeadlessViews<T>() => _headless.Where(v => v && !v.WasDiscarded).OfType<T>().ToArray();

		private View Create(Type viewType, string prefabName) {
			GameObject go;
			if (prefabName == null && viewType.IsDefined(typeof(NoPrefab), true)) {
				go = new GameObject(viewType.Name);
				go.transform.SetParent(DefaultViewContainer, false);
			}
			else {
				var path = prefabName ?? viewType.GetCustomAttribute<UsesPrefab>(true)?.Path ?? viewType.Name;
				var prefab = Resources.Load<GameObject>(path);
				if (prefab == null)
					throw new InvalidOperationException($"There is no prefab '{path}' for the view {viewType.Name}.");
				go = Instantiate(prefab, DefaultViewContainer, false);
			}
			return (View)(go.GetComponent(viewType) ?? go.AddComponent(viewType));
		}

		private void Bind(View view, IModel model, bool isMain, bool mount, Transform host, bool inPlace) {
			if (view == null)
				throw new ArgumentNullException(nameof(view), $"No view to bind to {model}.");
			view.Bind(this, model, $"{view.GetType().Name}@{++_lastId}");
			if (model != null)
				((Model)model).AddView(view, isMain);
			if (view is HeadlessView headless)
				_headless.Add(headless);

			view.Initialize();
			if (view.WasDiscarded)
				return;
			if (mount)
				view.Mount(inPlace ? null : host != null ? host : view.DetermineHost());
			else
				view.MarkLive();
			if (model != null)
				BindNestedViews(view, model, mount);
		}

		/// <summary>
		/// The views a view's prefab holds (its nearest enclosing view is this one) are bound to the
		/// same model in place, as views of it; those the view bound itself (to another model)
		/// without mounting them mount in place with it; headless ones are left.
		/// </summary>
		private void BindNestedViews(View view, IModel model, bool mount) {
			foreach (var nested in view.GetComponentsInChildren<View>(true)) {
				if (nested == view || nested is HeadlessView)
					continue;
				if (nested.transform.parent.GetComponentsInParent<View>(true).FirstOrDefault() != view)
					continue;
				if (nested.ViewSystem != null) {
					if (mount && !nested.WasMounted && nested.ViewState == ViewState.Active)
						nested.Mount(null);
					continue;
				}
				if (TargetType(nested.GetType())?.IsInstanceOfType(model) ?? false)
					Bind(nested, model, false, mount, null, inPlace: true);
			}
		}

		private static Type TargetType(Type viewType) {
			for (var type = viewType; type != null; type = type.BaseType) {
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(View<>))
					return type.GetGenericArguments()[0];
			}
			return null;
		}

		#endregion

		#region Discarding

		internal void Unbind(View view) {
			(view.GenericTarget as Model)?.RemoveView(view);
			if (view is HeadlessView headless)
				_headless.Remove(headless);
		}

		internal void FinishWhenDone(View view, Pollable wait) {
			StartCoroutine(FinishAfter(view, wait));
		}

		private static IEnumerator FinishAfter(View view, Pollable wait) {
			yield return wait;
			// A view bound again meanwhile (by a pool) is not finished.
			if (view.ViewState == ViewState.Discarding)
				view.FinishDiscard();
		}

		#endregion

		#region Models

		// Elements that finished initializing inside their parent's initialization, waiting for
		// the parent's views: an element's views come after its parent's (they may mount on them).
		private readonly Dictionary<Model, List<Model>> _waitingForParent = new Dictionary<Model, List<Model>>();

		private void SpawnDeclaredViews(Model model) => SpawnDeclaredViews(model, existing: false);

		/// <summary>
		/// For a model already in the world when the view system starts (existing), only the views
		/// declared with spawnForExistingModels.
		/// </summary>
		private void SpawnDeclaredViews(Model model, bool existing) {
			if (model is Element element && element.Parent != null && !element.Parent.IsFullyInitialized && !element.Parent.WasDiscarded) {
				if (!_waitingForParent.TryGetValue(element.Parent, out var waiting))
					_waitingForParent[element.Parent] = waiting = new List<Model>();
				waiting.Add(model);
				return;
			}
			// A class's own attributes come before those it inherits; a view type named on both
			// is spawned once, as the class says.
			var declared = model.GetType().GetCustomAttributes(typeof(SpawnsView), true).Cast<SpawnsView>();
			foreach (var spawns in declared.GroupBy(s => s.ViewType).Select(g => g.First()).Where(s => !existing || s.spawnForExistingModels))
				SpawnView(model, spawns.ViewType, spawns.isMainView, true, null, spawns.prefabOverride);
			if (_waitingForParent.Remove(model, out var children))
				foreach (var child in children.Where(c => !c.WasDiscarded))
					SpawnDeclaredViews(child, existing);
		}

		private void DiscardViewsOf(Model model) {
			foreach (var view in model.AllViews)
				view.Discard();
		}

		#endregion
	}
}
