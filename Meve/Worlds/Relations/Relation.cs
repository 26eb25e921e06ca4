namespace Meve.Worlds.Relations {

	using System;
	using Meve.Worlds.Events;
	using Meve.Worlds.Models;

	/// <summary>
	/// One direction of a relation pair: from a model to the models it is related to. Its inverse
	/// is the other direction; the two are always kept in step.
	/// </summary>
	public abstract class Relation {
		public string Name { get; }
		public Type DeclaringType { get; }
		public Arity Arity { get; }
		public Relation Inverse { get; internal set; }
		public RelationEvents Events { get; }

		protected Relation(Type declaringType, string name, Arity arity) {
			DeclaringType = declaringType;
			Name = name;
			Arity = arity;
			Events = new RelationEvents(name);
		}

		internal abstract IRelatedList CreateList(Model owner);

		public override string ToString() => $"{DeclaringType?.Name}.{Name}";
	}

	/// <summary>
	/// A relation seen by what it leads to.
	/// </summary>
	public abstract class RelationTo<TTo> : Relation {
		protected RelationTo(Type declaringType, string name, Arity arity) : base(declaringType, name, arity) { }

		internal override IRelatedList CreateList(Model owner) => new RelatedList<TTo>(owner, this);
	}

	public class Relation<TFrom, TTo> : RelationTo<TTo> {
		internal Relation(Type declaringType, string name, Arity arity) : base(declaringType, name, arity) { }
	}

	public class RelationEvents {
		/// <summary>
		/// Triggered on a model whenever a model joins or leaves its list for this relation.
		/// </summary>
		public Event<RelationEventData> Changed { get; }

		internal RelationEvents(string relationName) {
			Changed = new Event<RelationEventData>(relationName + ".Changed");
		}
	}

	public class RelationEventData {
		/// <summary>
		/// The model whose list changed.
		/// </summary>
		public readonly IModel from;
		/// <summary>
		/// The model that joined or left it.
		/// </summary>
		public readonly IModel to;

		public RelationEventData(IModel from, IModel to) {
			this.from = from;
			this.to = to;
		}
	}
}
