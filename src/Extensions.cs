using System;
using System.Collections.Generic;

namespace InfinityEngine.Extensions {
	/// <summary>
	/// LINQ helpers that netstandard2.1 lacks.
	/// </summary>
	public static class EnumerableExtensions {
		/// <summary>
		/// Keeps the first element of each key, in their order.
		/// </summary>
		public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector) {
			var seen = new HashSet<TKey>();
			foreach (var item in source) {
				if (seen.Add(keySelector(item))) yield return item;
			}
		}
	}
}
