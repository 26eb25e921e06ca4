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

		/// <summary>
		/// The kind's name as shown to the player; kinds that have a localized name override it.
		/// </summary>
		public virtual string LName => ID;

		/// <summary>
		/// How running text refers to the kind: its name in bold ("*name*"), unless the kind words
		/// it otherwise.
		/// </summary>
		public virtual string LReference => $"*{LName}*";

		/// <summary>
		/// A longer explanation to go with a reference, where there is room for one; none unless
		/// the kind gives one.
		/// </summary>
		public virtual string LReferenceExplanation => null;

		public override string ToString() => ID;
	}

}
