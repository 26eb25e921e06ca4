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

		public override string ToString() => ID;
	}

}
