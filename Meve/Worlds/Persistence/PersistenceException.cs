namespace Meve.Worlds.Persistence {

	using System;

	/// <summary>
	/// Saved data that cannot be read (or a value that cannot be written).
	/// </summary>
	public class PersistenceException : Exception {
		public PersistenceException(string message) : base(message) { }

		public PersistenceException(string message, Exception inner) : base(message, inner) { }
	}
}
