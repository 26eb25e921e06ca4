/*
 * A named value whose Value is recomputed on every read from BaseValue by running the applied
 * tweaks in Priority order. Each tweak gets the prop, the base and the running result. Apply and
 * Unapply maintain the tweak list and tell the tweak it was added or removed.
 */
namespace Meve.Worlds.Properties {

	using System.Collections.Generic;
	using System.Linq;
	using Meve.Worlds.Properties.Tweaks;

	public abstract class Prop {
		public string Name { get; }

		protected Prop(string name) {
			Name = name;
		}
	}

	/// <summary>
	/// A named value: a base value, and the tweaks applied on top of it.
	/// </summary>
	public class Prop<T> : Prop {
		private readonly List<IPropTweak<T>> _tweaks = new List<IPropTweak<T>>();

		public T BaseValue { get; set; }

		public Prop(string name, T baseValue) : base(name) {
			BaseValue = baseValue;
		}

		public T Value {
			get {
				var value = BaseValue;
				// OrderBy is stable, so equal priorities run in the order they were applied. Base
				// 10 with a priority-0 tweak adding 5 and a priority-1 tweak doubling reads 30.
				foreach (var tweak in _tweaks.OrderBy(t => t.Priority))
					value = tweak.OnGetValue(this, BaseValue, value);
				return value;
			}
		}

		public void Apply(IPropTweak<T> tweak) {
			_tweaks.Add(tweak);
			tweak.OnApplied(this);
		}

		public void Unapply(IPropTweak<T> tweak) {
			if (_tweaks.Remove(tweak))
				tweak.OnRemoved(this);
		}

		public static implicit operator T(Prop<T> prop) => prop.Value;

		public override string ToString() => $"{Name}={Value}";
	}
}
