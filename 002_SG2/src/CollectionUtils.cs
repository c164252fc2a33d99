/*
 * Compares lists element by element in index order and searches a list using a supplied equality
 * comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class CollectionUtils
{
	public static bool ListsAreEqual<T>(IList<T> a1, IList<T> a2, IEqualityComparer<T> comparer)
	{
		// The same reference, including both null, counts as equal. Otherwise a single null or a
		// length mismatch returns false before any element is compared.
		if (a1 == a2)
		{
			return true;
		}

		if (a1 == null || a2 == null || a1.Count != a2.Count)
		{
			return false;
		}

		for (int i = 0; i < a1.Count; i++)
		{
			if (!comparer.Equals(a1[i], a2[i]))
			{
				return false;
			}
		}

		return true;
	}

	public static bool ListsAreEqual<T>(IList<T> a1, IList<T> a2)
	{
		return ListsAreEqual<T>(a1, a2, EqualityComparer<T>.Default);
	}

	public static bool Contains<T>(IList<T> a, T b, IEqualityComparer<T> comparer)
	{
		foreach (T e in a)
		{
			if (comparer.Equals(b, e))
			{
				return true;
			}
		}

		return false;
	}
}
