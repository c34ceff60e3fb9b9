// Stand-in for the licence dongle interface (DInterface.Dongle); these hosts have no dongle. It
// reports one present dongle, whose key is none of the licence keys the portal modules ask for,
// and it licenses nothing: the dongle's licence list is empty, so every licence check of the
// modules refuses, as it must without a licence.
using System.Collections.Generic;

namespace DInterface.Dongle
{
	public static class Dongle
	{
		/// <summary>
		/// The keys of the dongles present: one dongle.
		/// </summary>
		static readonly int[] _Keys = { 10000 };

		/// <summary>
		/// The licences the present dongle grants, licence key to number of users: none.
		/// </summary>
		static readonly Dictionary<int, int> _Licences = new Dictionary<int, int>();

		public static bool IsLicensed(int Key)
		{
			int users;
			return IsLicensed(Key, out users);
		}

		/// <summary>
		/// Whether the dongle grants the licence key, with the number of users it grants.
		/// </summary>
		public static bool IsLicensed(int Key, out int Users)
		{
			return _Licences.TryGetValue(Key, out Users);
		}

		/// <summary>
		/// The keys of the dongles present, with their count.
		/// </summary>
		public static int[] GetAccessibleKeys(out int Count)
		{
			Count = _Keys.Length;
			return (int[])_Keys.Clone();
		}
	}
}
