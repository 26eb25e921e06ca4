namespace Meve.Worlds.Views {

	using System;
	using System.Linq;
	using Meve.Async;
	using Meve.Worlds.Events;
	using Meve.Worlds.Models;
	using Meve.Worlds.Services;
	using UnityEngine;

	/// <summary>
	/// A view: a component that the view system binds (to a model, or headless), initializes,
	/// mounts under the transform DetermineHost names, and discards. Discarding waits for the
	/// Pollable that OnDiscard returns before the game object is destroyed. A view is a source and
	/// an owner of events; its listeners go when it is discarded.
	/// </summary>
	public abstract class View : MonoBehaviour, IView, IListenerOwner {

		public static class Events {
			public static readonly Event<View> AfterViewMounted = new Event<View>("AfterViewMounted");
			public static readonly Event<View> BeforeViewDiscarded = new Event<View>("BeforeViewDiscarded");
			public static readonly Event<View> AfterViewDiscarded = new Event<View>("AfterViewDiscarded");
		}

		private ViewState _state;
		private IModel _target;

		public string ID { get; private set; }
		public ViewSystem ViewSystem { get; private set; }
		public World World => ViewSystem?.World;
		public ServiceRegistry Services => ViewSystem?.Services;
		public IModel GenericTarget => _target;

		/// <summary>Destroyed as soon as the engine has destroyed the object, however that came about.</summary>
		public ViewState ViewState => this ? _state : ViewState.Destroyed;
		public bool WasDiscarded => ViewState >= ViewState.Discarding;
		public bool WasDestroyed => ViewState == ViewState.Destroyed;
		/// <summary>Whether the view was placed under its host (a view bound without mounting was not).</summary>
		internal bool WasMounted { get; private set; }

		/// <summary>Runs once the view is bound: Target, World and Services are set.</summary>
		protected virtual void OnInitialize() { }

		/// <summary>Runs once the view is placed under its host.</summary>
		protected virtual void OnMount() { }

		/// <summary>
		/// Runs when the view is discarded; the object is destroyed once the returned Pollable is
		/// done (at once when it returns null).
		/// </summary>
		protected virtual Pollable OnDiscard() => null;

		/// <summary>
		/// The transform to mount the view under; null leaves it where it is (a new view stays in
		/// the view system's default container).
		/// </summary>
		public virtual Transform DetermineHost() => null;

		#region Life

		internal void Bind(ViewSystem system, IModel target, string id) {
			ViewSystem = system;
			_target = target;
			ID ??= id;
			_state = ViewState.Mounting;
		}

		internal void Initialize() {
			OnInitialize();
			foreach (var component in GetComponentsInChildren<ViewComponent>(true)) {
				if (component.GetComponentsInParent<View>(true).FirstOrDefault() == this)
					component.Attach(this);
			}
		}

		internal void Mount(Transform host) {
			if (host != null && host != transform && transform.parent != host)
				transform.SetParent(host, false);
			_state = ViewState.Active;
			WasMounted = true;
			OnMount();
			Trigger(Events.AfterViewMounted, this);
		}

		internal void MarkLive() {
			_state = ViewState.Active;
		}

		/// <summary>
		/// Unbinds the view and destroys its object once what OnDiscard returned is done; not
		/// animated, the discard finishes at once. An object deactivated before the discard
		/// finishes is kept, not destroyed: whoever deactivated it (a pool) reuses it. Discarding
		/// again changes nothing.
		/// </summary>
		public void Discard(bool animated = true) {
			if (!this || _state >= ViewState.Discarding)
				return;
			if (ViewSystem == null) {
				// Never bound: nothing listens and nothing is linked.
				_state = ViewState.Discarded;
				Destroy(gameObject);
				return;
			}
			_state = ViewState.Discarding;
			Trigger(Events.BeforeViewDiscarded, this);
			var wait = OnDiscard();
			ViewSystem.Unbind(this);
			if (!animated || wait == null || wait.IsDone)
				FinishDiscard();
			else
				ViewSystem.FinishWhenDone(this, wait);
		}

		public void DiscardIfNeeded() {
			if (!WasDiscarded)
				Discard();
		}

		internal void FinishDiscard() {
			if (_state >= ViewState.Discarded)
				return;
			_state = ViewState.Discarded;
			Trigger(Events.AfterViewDiscarded, this);
			var events = World?.EventSystem;
			if (events != null) {
				events.Forget(this);
				if (this) {
					foreach (var component in GetComponentsInChildren<ViewComponent>(true))
						events.Forget(component);
				}
			}
			if (this && gameObject.activeSelf)
				Destroy(gameObject);
		}

		#endregion

		#region Events

		public void Trigger<T>(Event<T> evt, T data) => World?.EventSystem.Trigger(this, evt, data);

		public IEventListener ListenTo<T>(Event<T> evt, Action<T> handler, IListenerOwner owner = null)
			=> BoundEvents().ListenTo(this, evt, owner, handler);

		public IEventListener ListenTo<T>(Event<T> evt, Action handler, IListenerOwner owner = null)
			=> BoundEvents().ListenTo(this, evt, owner, handler);

		private EventSystem BoundEvents() => World?.EventSystem
			?? throw new InvalidOperationException($"{GetType().Name} is not bound by a view system yet, so nothing can listen to it.");

		#endregion

		#region Components

		/// <summary>
		/// Adds a view component to a game object of this view and attaches it to this view.
		/// </summary>
		public T AttachDynamicComponent<T>(Component host) where T : ViewComponent {
			var component = host.gameObject.AddComponent<T>();
			component.Attach(this);
			return component;
		}

		#endregion
	}

	/// <summary>
	/// A view of a model of type T.
	/// </summary>
	public abstract class View<T> : View {
		public T Target => (T)GenericTarget;
	}

	/// <summary>
	/// A view with no model: spawned by the view system on its own.
	/// </summary>
	public abstract class HeadlessView : View {
	}
}
