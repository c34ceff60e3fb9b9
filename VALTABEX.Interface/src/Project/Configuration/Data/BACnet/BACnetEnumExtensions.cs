/*
 * Turns BACnet enum values into short display names. Object types lose their "BACnetObjectType"
 * text. Property identifiers lose a fixed nine-character prefix and, by default, become lower-case
 * hyphenated words; a few names with runs of capitals are rewritten first so that they split into
 * words.
 */
using System;
using System.Text.RegularExpressions;

namespace VALTABEX.Interface.Project.Configuration.Data.BACnet
{
	public static class BACnetEnumExtensions
	{
		public static string ToShortString(this BACnetObjectType instance)
		{
			return instance.ToString().Replace("BACnetObjectType", string.Empty);
		}
		/// <summary>
		/// Rewrites names whose runs of capitals would hyphenate badly; any other name passes
		/// through unchanged.
		/// </summary>
		static string shapePropertyName( string propertyName )
		{
			switch ( propertyName )
			{
				case "maxAPDUlengthAccepted":
					return "maxApduLengthAccepted";
				case "numberOfAPDUretries":
					return "numberOfApduRetries";
				case "activeCOVSubscriptions":
					return "activeCovSubscriptions";
				case "localDeviceID":
					return "localDeviceId";
			}
			return propertyName;
		}
		public static string ToShortString(this BACnetPropertyIdentifier instance, bool hyphenatedNotation)
		{
			// Drops the first nine characters of the enum member name before any reshaping.
			string propertyName = instance.ToString().Substring(9);

			if (hyphenatedNotation)
			{
				// Each match is a character followed by a capital, and the capital becomes "-"
				// plus its lower case. "maxAPDUlengthAccepted" is shaped to
				// "maxApduLengthAccepted" and yields "max-apdu-length-accepted". Unshaped it would
				// give "max-aP-dUlength-accepted", because matches don't overlap.
				propertyName = Regex.Replace(shapePropertyName(propertyName), @".[A-Z]", match => match.ToString()[0] + "-" + Char.ToLower(match.ToString()[1]));
			}

			return propertyName;
		}
		public static string ToShortString(this BACnetPropertyIdentifier instance)
		{
			return instance.ToShortString(hyphenatedNotation: true);
		}
	}
}
