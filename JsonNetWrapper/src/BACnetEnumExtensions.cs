using System;
using System.Text.RegularExpressions;

namespace JsonNetWrapper
{
    public static class BACnetEnumExtensions
    {
        /// <summary>
        /// Returns the BACnetObjectType name without the prefix of the Enum
        /// </summary>
        /// <param name="instance">BACnetObjectType instance</param>
        public static string ToShortString(this BACnetObjectType instance)
        {
            // Removes the text anywhere in the name, not only at the start.
            // GetObjectIdentifierAddress repeats this replace.
            return instance.ToString().Replace("BACnetObjectType", String.Empty);
        }

        /// <summary>
        /// Helper function to accomodate flipping the configuration namespaces used in the BACnet Handler variables
        /// as defined in ConfigMixHanlder.config files. Not all variables have the same case style especially in properties
        /// specified as constants in the BACnetProtocol class (LPBACWIN)
        /// </summary>
        private static string shapePropertyName(string propertyName)
        {
            switch (propertyName)
            {
                case "maxAPDUlengthAccepted":
                    return "maxApduLengthAccepted";
                case "numberOfAPDUretries":
                    return "numberOfApduRetries";
                case "activeCOVSubscriptions":
                    return "activeCovSubscriptions";
                case "localDeviceID":
                    return "localDeviceId";
                default:
                    break;
            }

            return propertyName;
        }

        /// <summary>
        /// Adds a hyphen to the variable strings of the BACnetPropertyIdentifiers
        /// </summary>
        public static string ToShortString(this BACnetPropertyIdentifier instance, bool hyphenatedNotation)
        {
            // Drops the first nine characters of the enum member name. A name shorter than nine
            // characters throws.
            var propertyName = instance.ToString().Substring(9);

            if (hyphenatedNotation)
            {
                // Must run before the regex. With runs of capitals, "maxAPDUlengthAccepted" would
                // become "max-aP-dUlength-accepted" instead of "max-apdu-length-accepted".
                propertyName = shapePropertyName(propertyName);

                // Each character followed by a capital gets a hyphen, and the capital is
                // lowercased. For example, "maxApduLengthAccepted" becomes
                // "max-apdu-length-accepted". A leading capital is left unchanged.
                propertyName = Regex.Replace(propertyName, ".[A-Z]", match => match.ToString()[0] + "-" + Char.ToLower(match.ToString()[1]));
            }

            return propertyName;
        }

        /// <summary>
        /// Adds a hyphen to the variable strings of the BACnetPropertyIdentifiers
        /// </summary>
        public static string ToShortString(this BACnetPropertyIdentifier instance)
        {
            return instance.ToShortString(hyphenatedNotation: true);
        }
    }
}
