namespace Meve.Worlds.UI.Events {

	using UnityEngine;

	/// <summary>
	/// A key going down, staying down or coming up.
	/// </summary>
	public abstract class UIKeyEvent : UIEvent {
		public KeyCode Key { get; set; }

		public override string ToString() => $"{GetType().Name}({Key})";
	}

	public class UIEKeyDown : UIKeyEvent {
		/// <summary>Set by EatPaired: the rest of this key press is not delivered.</summary>
		public bool PairedEaten { get; private set; }

		/// <summary>
		/// Keeps the rest of this key press (its held and up events) from being delivered, so a
		/// handler that acts on the press (say, opens a prompt) does not see it again.
		/// </summary>
		public void EatPaired() {
			PairedEaten = true;
		}
	}

	public class UIEKeyHeld : UIKeyEvent {
	}

	public class UIEKeyUp : UIKeyEvent {
	}
}
