/*
 * Helpers for the BACnet engine. They format a six-byte address as "a.b.c.d:port", test instance
 * numbers against inclusive accept ranges, and convert range lists to and from comma-separated
 * text. They also filter object and property lists, and resolve objects by address through a
 * static cache shared by all callers.
 */
namespace VALTABEX.Project.Extensions.BACnetConnect
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine;

	using com.scadaengine.bacnet;

	/// <summary>
	/// very specific convenience functions for BACnet usage
	/// </summary>
	public static class BACnetExtensionMethods
	{
		/// <summary>
		/// Maps address strings to objects found by GetByAddress. It is static, so one cache serves
		/// every dictionary the method is called on.
		/// </summary>
		private static ConcurrentDictionary<string, SimpleBACnetObject>
			addressedObjectCache = new ConcurrentDictionary<string, SimpleBACnetObject>();

		/// <summary>
		/// Make a string out of bytes. This is a good way for making
		/// a common BACnetAddress string from an address string array
		/// </summary>
		/// <param name="instance">The array instance</param>
		internal static string ToLocationString(this byte[] instance)
		{
			// Null input, or any length other than six, yields this empty string.
			string result = string.Empty;
			if (instance != null
				&& instance.Length == 6)
			{
				var arrPort = (instance[4] << 8) + instance[5];
				result = string.Format(@"{0}.{1}.{2}.{3}:{4}",
					instance[0],
					instance[1],
					instance[2],
					instance[3],
					arrPort);
			}
			return result;
		}
		internal static bool WithinAcceptedRange(this int instance, int lowBorder, int highBorder)
		{
			// Both borders are inclusive. A negative low border means 0 and a negative high border
			// means SimpleBACnetDevice.MaxInstance, so (-1,-1) accepts 0 through MaxInstance.
			if (lowBorder < 0)
			{
				lowBorder = 0;
			}
			if (highBorder < 0)
			{
				highBorder = SimpleBACnetDevice.MaxInstance;
			}
			return instance >= lowBorder && instance <= highBorder;
		}

		/// <summary>
		/// Does this instance belong to any of the given ranges.
		/// E.g. for restricted object discovery
		/// </summary>
		/// <param name="instance">The instance</param>
		/// <param name="ranges">List of range items</param>
		/// <returns>Whether or not is instance</returns>
		internal static bool WithinAcceptedRanges(this int instance, AcceptRange[] ranges)
		{
			// True when at least one range contains the instance; an empty array yields false.
			var subset = from range in ranges where
				BACnetExtensionMethods.WithinAcceptedRange(instance, range.LowLimit, range.HighLimit)
				select range;
			return subset.Count<AcceptRange>() > 0;
		}

		internal static AcceptRange[] ToAcceptRanges(this string instance)
		{
			// Each comma-separated piece, including an empty one from "" or a trailing comma, is
			// handed to the AcceptRange constructor as is.
			string[] li = instance.Split(new[] { ',' });
			var res = from range in li
				select new AcceptRange(range);
			return res.ToArray<AcceptRange>();
		}

		internal static string ToRangesString(this AcceptRange[] instance)
		{
			var res = from range in instance
					  select range.ToString();
			return string.Join(",", res);
		}

		internal static IEnumerable<SimpleBACnetObject> GetByType(this List<SimpleBACnetObject> instance,
			BACnetObjectType objectType)
		{
			// Deferred query: the list is filtered when the result is enumerated, so later list
			// changes show up.
			var result = from sbo in instance where sbo.ObjectType == objectType select sbo;
			return result;
		}

		internal static SimpleBACnetProperty GetByIdentifier(
			this List<SimpleBACnetProperty> instance,
			BACnetPropertyIdentifier propertyIdentifier)
		{
			var result = instance.Where(sbp => sbp.PropertyIdentifier == propertyIdentifier).FirstOrDefault();
			return result;
		}
		internal static SimpleBACnetProperty GetByIdentifier(
			this List<SimpleBACnetProperty> instance,
			ValtabexSpecificPropertyIdentifier propertyIdentifier)
		{
			// Compares the underlying integer values, so Valtabex-specific identifiers can match
			// entries stored as BACnetPropertyIdentifier.
			var result = instance.Where(sbp => (int)sbp.PropertyIdentifier == (int)propertyIdentifier).FirstOrDefault();
			return result;
		}
		internal static SimpleBACnetObject GetByAddress(
			this ConcurrentDictionary<string, SimpleBACnetObject> instance, string address)
		{
			SimpleBACnetObject result;
			// A cache hit is returned without consulting the passed dictionary.
			if (addressedObjectCache.ContainsKey(address))
			{
				return addressedObjectCache[address];
			}
			var valueBase = instance.Values;
			// Linear scan over all values. Only found objects are cached, so unknown addresses are
			// scanned again on every call.
			result = valueBase.Where(sbo => sbo.Address == address).FirstOrDefault();
			if (result != null)
			{
				addressedObjectCache[address] = result;
			}
			return result;
		}

		internal static bool IsValid(this CBACnetDate instance)
		{
			// Only month and day are checked; the year is not.
			return instance.GetMonth() > 0 && instance.GetDay() > 0;
		}
	}
}
