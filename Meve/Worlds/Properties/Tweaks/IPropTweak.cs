namespace Meve.Worlds.Properties.Tweaks {

	/// <summary>
	/// Changes what a prop reads as while it is applied. Tweaks apply in ascending priority, each
	/// getting the value the previous ones made.
	/// </summary>
	public interface IPropTweak<T> {
		int Priority { get; }

		void OnApplied(Prop<T> prop);
		void OnRemoved(Prop<T> prop);
		T OnGetValue(Prop<T> prop, T baseValue, T currentValue);
	}
}
