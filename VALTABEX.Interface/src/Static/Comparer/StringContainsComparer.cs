/*
 * An equality comparer whose Equals means "x contains y" under the invariant culture, ignoring
 * case if that was requested at construction. The static Compare runs the same test without an
 * instance.
 */
using System;
using System.Collections.Generic;

namespace VALTABEX.Interface.Static.Comparer
{
	public class StringContainsComparer : IEqualityComparer<string>
	{
		private StringComparison _ComparsionMode;

		public StringContainsComparer(bool ignoreCase)
		{
			_ComparsionMode = ignoreCase == true ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
		}

		/// <summary>
		/// Argument order matters: Equals("abcd", "bc") is true but Equals("bc", "abcd") is false.
		/// Two nulls are equal and a single null is not. An empty y is found in any non-null x.
		/// </summary>
		public bool Equals(string x, string y)
		{
			if (x == null && y == null)
			{
				return true;
			}
			else if (x == null || y == null)
			{
				return false;
			}
			else
			{
				return x.IndexOf(y, _ComparsionMode) != -1;
			}
		}

		public int GetHashCode(string obj)
		{
			return obj != null ? obj.GetHashCode() : 0;
		}

		/// <summary>
		/// Same null rules and containment test as Equals, but the case mode is chosen per call
		/// instead of per instance.
		/// </summary>
		public static bool Compare(string x, string y, bool ignoreCase)
		{
			if (x == null && y == null)
			{
				return true;
			}
			else if (x == null || y == null)
			{
				return false;
			}
			else
			{
				return x.IndexOf(y, ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture) != -1;
			}
		}
	}
}
