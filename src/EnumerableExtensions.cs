/*
 * Pairs two sequences element by element through a combining function and stops when either runs
 * out, dropping the longer sequence's extra items.
 */
using System;
using System.Collections.Generic;

namespace ProteoWizardDataReader
{
	static class EnumerableExtensions
	{
		public static IEnumerable<TResult> Zip<TFirst, TSecond, TResult>(
			this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> func)
		{
			using (IEnumerator<TFirst> e1 = first.GetEnumerator())
			using (IEnumerator<TSecond> e2 = second.GetEnumerator())
				while (e1.MoveNext() && e2.MoveNext())
					yield return func(e1.Current, e2.Current);
		}
	}
}
