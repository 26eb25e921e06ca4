namespace Meve.Worlds.Models {

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.CustomDatas;
	using Meve.Worlds.Elements;
	using Meve.Worlds.Events;
	using Meve.Worlds.Relations;
	using Meve.Worlds.Services;

	/// <summary>
	/// A thing in a world. Joining a world runs OnInitialize, then OnCreate (OnRestore for a restored
	/// model, OnRevive for a discarded one coming back), then the same for each element, then
	/// OnFullyInitialized and the AfterFullyInitialized event. Discarding triggers BeforeDiscarded,
	/// discards the elements, runs OnDiscard, unlinks the relations, leaves the world, triggers
	/// AfterDiscarded and drops the listeners the model owns and those listening to it.
	/// </summary>
	public abstract partial class Model : IModel {

		public static class Events {
			public static readonly Event<Model> AfterFullyInitialized = new Event<Model>("AfterFullyInitialized");
			public static readonly Event<Model> AfterChanged = new Event<Model>("AfterChanged");
			public static readonly Event<Model> BeforeDiscarded = new Event<Model>("BeforeDiscarded");
			public static readonly Event<Model> AfterDiscarded = new Event<Model>("AfterDiscarded");
		}

		internal enum Arrival {
			New,
			Restored,
			Revived,
		}

		private List<Element> _elements = new List<Element>();
		private Dictionary<Relation, IRelatedList> _relations = new Dictionary<Relation, IRelatedList>();
		private List<EventSystem.Listener> _pendingListeners;
		private CustomDataStore _customData;

		public string ID { get; internal set; }
		public World World { get; private set; }
		public ServiceRegistry Services => World?.Services;
		public ModelState ModelState { get; private set; } = ModelState.AboutToExist;
		public bool IsInitialized { get; private set; }
		public bool IsFullyInitialized { get; private set; }
		public bool WasDiscarded => ModelState == ModelState.Discarded;
		public CustomDataStore CustomData => _customData ??= new CustomDataStore();

		protected virtual void OnCreate() { }
		protected virtual void OnRestore() { }
		protected virtual void OnRevive() { }
		protected virtual void OnInitialize() { }
		protected virtual void OnFullyInitialized() { }
		protected virtual void OnWorldRestored() { }
		protected virtual void OnDiscard() { }

		public virtual bool ShouldBePersisted() => true;

		/// <summary>
		/// For a model restored from a save without running a constructor: what the field
		/// initializers give.
		/// </summary>
		internal void PrepareUnconstructed() {
			_elements = new List<Element>();
			_relations = new Dictionary<Relation, IRelatedList>();
			ModelState = ModelState.AboutToExist;
		}

		#region Life

		internal void Enter(World world, Arrival arrival) {
			Begin(world, arrival);
			Finish(world, arrival);
		}

		/// <summary>The arrival up to the model's own initialization (OnInitialize, then OnCreate,
		/// OnRestore or OnRevive), and its elements' too when asked.</summary>
		internal void Begin(World world, Arrival arrival, bool elements = false) {
			World = world;
			ModelState = ModelState.Initializing;
			IsInitialized = false;
			IsFullyInitialized = false;
			world.Register(this);
			if (_pendingListeners != null) {
				foreach (var listener in _pendingListeners.Where(l => !l.IsRemoved))
					world.EventSystem.Attach(listener, ID);
				_pendingListeners = null;
			}

			// OnInitialize sets up what every arrival needs (caches, listeners) ahead of OnCreate,
			// which may already use it (ConstantRegistry's ReloadData clears its bonus cache).
			OnInitialize();
			switch (arrival) {
				case Arrival.New:
					OnCreate();
					break;
				case Arrival.Restored:
					OnRestore();
					break;
				case Arrival.Revived:
					OnRevive();
					break;
			}
			IsInitialized = true;
			if (elements)
				foreach (var element in _elements.ToArray())
					if (element.ModelState == ModelState.AboutToExist)
						element.Begin(world, arrival, true);
		}

		/// <summary>The rest of the arrival: the elements, then full initialization.</summary>
		internal void Finish(World world, Arrival arrival) {
			// Elements added before this point wait for the parent's OnInitialize; later ones
			// join the world as they are added.
			foreach (var element in _elements.ToArray())
				if (element.ModelState == ModelState.AboutToExist)
					element.Enter(world, arrival);
				else if (element.ModelState == ModelState.Initializing && element.IsInitialized)
					element.Finish(world, arrival);

			OnFullyInitialized();
			IsFullyInitialized = true;
			ModelState = ModelState.Existing;
			Trigger(Events.AfterFullyInitialized, this);
		}

		internal void WorldRestored() {
			OnWorldRestored();
		}

		public void Discard() {
			if (ModelState == ModelState.Discarded || ModelState == ModelState.Discarding)
				return;
			if (World == null) {
				// Never joined a world: nothing listens and nothing is linked through events.
				ModelState = ModelState.Discarded;
				(this as Element)?.Parent?.ForgetElement((Element)this);
				return;
			}

			ModelState = ModelState.Discarding;
			Trigger(Events.BeforeDiscarded, this);
			for (var i = _elements.Count - 1; i >= 0; i--) {
				if (i < _elements.Count)
					_elements[i].Discard();
			}
			OnDiscard();
			foreach (var list in _relations.Values.ToArray())
				list.Clear();
			World.Unregister(this);
			(this as Element)?.Parent?.ForgetElement((Element)this);

			ModelState = ModelState.Discarded;
			World.EventSystem.Trigger(this, Events.AfterDiscarded, this);
			World.EventSystem.Forget(this);
		}

		#endregion

		#region Events

		public void Trigger<T>(Event<T> evt, T data = default) {
			// A model outside a world, or gone from it, has nobody to tell.
			if (World == null || ModelState == ModelState.Discarded)
				return;
			World.EventSystem.Trigger(this, evt, data);
		}

		public void TriggerChange() => Trigger(Events.AfterChanged, this);

		public IEventListener ListenTo<T>(Event<T> evt, Action<T> handler, IListenerOwner owner = null)
			=> Listen(new EventSystem.Listener(evt, owner, handler, EventSystem.DefaultPriority));

		public IEventListener ListenTo<T>(Event<T> evt, Action handler, IListenerOwner owner = null)
			=> Listen(new EventSystem.Listener(evt, owner, handler, EventSystem.DefaultPriority));

		private IEventListener Listen(EventSystem.Listener listener) {
			if (World == null) {
				// Held until the model joins a world and gets its ID.
				(_pendingListeners ??= new List<EventSystem.Listener>()).Add(listener);
				return listener;
			}
			return World.EventSystem.Attach(listener, ID);
		}

		#endregion

		#region Elements

		public T AddElement<T>(T element) where T : IModel {
			var e = element as Element
				?? throw new ArgumentException($"{element} is not an element, so it cannot be added to {this}.");
			if (e.Parent != null)
				throw new InvalidOperationException($"{e} is already an element of {e.Parent}.");
			e.Parent = this;
			_elements.Add(e);
			if (IsInitialized && ModelState != ModelState.Discarded)
				e.Enter(World, Arrival.New);
			return element;
		}

		public T Element<T>() where T : class {
			return TryGetElement<T>()
				?? throw new InvalidOperationException($"{this} has no element of type {typeof(T).Name}.");
		}

		public T TryGetElement<T>() where T : class => _elements.OfType<T>().FirstOrDefault();

		public bool HasElement<T>() where T : class => _elements.OfType<T>().Any();

		public IEnumerable<T> Elements<T>() where T : class => _elements.OfType<T>().ToArray();

		public void RemoveElement(Element element) {
			if (element.Parent == this)
				element.Discard();
		}

		public void RemoveAllElements() {
			foreach (var element in _elements.ToArray())
				element.Discard();
		}

		internal void ForgetElement(Element element) => _elements.Remove(element);

		#endregion

		#region Relations

		public RelatedList<T> RelatedList<T>(RelationTo<T> relation) => (RelatedList<T>)ListFor(relation);

		public RelatedValue<T> RelatedValue<T>(RelationTo<T> relation) => new RelatedValue<T>(RelatedList(relation));

		internal IEnumerable<KeyValuePair<Relation, IRelatedList>> RelationLists => _relations;

		internal IRelatedList ListFor(Relation relation) {
			if (!_relations.TryGetValue(relation, out var list))
				_relations[relation] = list = relation.CreateList(this);
			return list;
		}

		#endregion

		public override string ToString() => ID ?? GetType().Name;
	}
}
