namespace Meve.Utilities {
	using System.Collections.Generic;

	/// <summary>
	/// Remembers the last value it was given, to act only on changes: WasNot(x) tells whether x
	/// differs from the held value and, if so, holds x from then on (the old value becomes Previous).
	/// A value type: a field left unset holds default(T), as the callers' unset fields expect.
	/// </summary>
	public struct Latch<T> {

		private T _value;

		public T Previous { get; private set; }

		public Latch(T initial) {
			_value = initial;
			Previous = initial;
		}

		public static implicit operator Latch<T>(T initial) => new Latch<T>(initial);

		/// <summary>Setting the value directly (no comparison) also moves the old one to Previous.</summary>
		public T Value {
			get => _value;
			set {
				Previous = _value;
				_value = value;
			}
		}

		public bool WasNot(T value) {
			if (EqualityComparer<T>.Default.Equals(_value, value)) return false;
			Value = value;
			return true;
		}

		public bool WasAlready(T value) => !WasNot(value);

		public override string ToString() => $"Latch({_value})";
	}

}
