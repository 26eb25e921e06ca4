namespace Dorsadex.DataDrivens {

	/// <summary>
	/// The base of every kind read from data: an instance is known by its ID, and a reference to it
	/// is saved as "Type:ID" (see DataDrivenSerialization).
	/// </summary>
	public abstract class DataDriven {

		public string ID { get; }

		protected DataDriven(string id) {
			ID = id;
		}

		/// <summary>The name shown to the player; kinds with a localized name override it.</summary>
		public virtual string LName => ID;

		/// <summary>How text refers to the kind, emphasized.</summary>
		public virtual string LReference => $"*{LName}*";

		/// <summary>A short explanation shown beside a reference; none unless the kind has one.</summary>
		public virtual string LReferenceExplanation => null;

		public override string ToString() => ID;
	}

}
