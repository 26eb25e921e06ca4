namespace Meve.Extensions {
	using System;

	public static class ObjectExtensions {

		/// <summary>Passes the value through the function, so a chain of steps reads left to right.</summary>
		public static TResult Pipe<T, TResult>(this T value, Func<T, TResult> step) => step(value);
	}

}
