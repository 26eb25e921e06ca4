namespace Meve.Async {
	using System.Collections;

	/// <summary>
	/// A completion token: whoever started a piece of work hands it out, marks it done when the work
	/// ends, and whoever waits polls IsDone. A coroutine can wait for it with `yield return pollable`
	/// (it is an enumerator that keeps going until the token is done).
	/// </summary>
	public class Pollable : IEnumerator {

		public bool IsDone { get; private set; }

		/// <summary>Marks the work done; marking it again changes nothing.</summary>
		public void MarkDone() {
			IsDone = true;
		}

		bool IEnumerator.MoveNext() => !IsDone;

		object IEnumerator.Current => null;

		void IEnumerator.Reset() { }
	}

}
