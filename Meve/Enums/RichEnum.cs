namespace Meve.Enums {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	/// <summary>
	/// An enum whose values are objects: each value is a static field of its class holding an
	/// instance made with the value's name. The values of a class are its static fields of that
	/// class's type, in declaration order.
	/// </summary>
	public abstract class RichEnum {

		private static readonly Dictionary<Type, RichEnum[]> s_values = new Dictionary<Type, RichEnum[]>();

		public string EnumName { get; }

		protected RichEnum(string enumName) {
			EnumName = enumName;
		}

		/// <summary>The value's position among its type's values, in declaration order.</summary>
		public int EnumOrdinal {
			get {
				for (var type = GetType(); type != typeof(RichEnum); type = type.BaseType) {
					var index = Array.IndexOf(ValuesOf(type), this);
					if (index >= 0) return index;
				}
				return -1;
			}
		}

		public static IEnumerable<T> AllValuesOfType<T>() where T : RichEnum {
			return ValuesOf(typeof(T)).Cast<T>();
		}

		/// <summary>The first value (in declaration order) of that name; throws when there is none.</summary>
		public static T ValueByName<T>(string name) where T : RichEnum {
			return AllValuesOfType<T>().FirstOrDefault(value => value.EnumName == name)
				?? throw new ArgumentException($"{typeof(T).Name} has no value named '{name}'.");
		}

		private static RichEnum[] ValuesOf(Type type) {
			lock (s_values) {
				if (!s_values.TryGetValue(type, out var values)) {
					values = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly)
						.Where(field => type.IsAssignableFrom(field.FieldType))
						.Select(field => field.GetValue(null) as RichEnum)
						.Where(value => value != null)
						.Distinct()
						.ToArray();
					s_values[type] = values;
				}
				return values;
			}
		}

		public override string ToString() => EnumName;
	}

}
