/*
 * Extension helpers for export templates: they format values for output and locate or replace
 * token-delimited markup in text built with a StringBuilder or in an Excel worksheet range. The
 * string helpers work on the full text of the builder, and ReplaceWithTokens returns a new builder
 * rather than changing the one passed in. The Range overload of FindWithTokens returns null when
 * either token is missing, and it may clear the token text from the cells. GetAttributeValue reads
 * an attribute from an enum member and projects one value from it.
 */
using System;
using System.Linq;
using System.Text;

using NetOffice.ExcelApi;

namespace VALTABEX.Project.Data.Export
{
    /// <summary>
    /// Extension methods library class.
    /// </summary>
    public static class ExtensionMethods
    {
       /// <summary>
        /// Array to string representation.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string ToString(this double[] instance, string format)
        {
            // Each value uses the current culture, so {1.5, 2} with "0.0" gives "1.5 2.0" where
            // the decimal separator is a period.
            string[] stringArray = instance.Select(d => d.ToString(format)).ToArray();

            return String.Join(" ", stringArray);
        }

       /// <summary>
        /// Trims the input to the first occurrence of the closing token.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static string TrimEndAsMarkup(this String instance, char closingToken)
        {
            int index = instance.IndexOf(closingToken);
            // The closing character is kept: "{A:0}x}" with '}' gives "{A:0}". Input without it
            // comes back unchanged.
            return (index == -1) ? instance : instance.Substring(0, index + 1);
        }

        public static object ReplaceNaN(this double instance, object replacement)
        {
            // A non-NaN input is returned as a boxed double, so callers can write either the
            // number or the replacement object.
            return double.IsNaN(instance) ? replacement : instance;
        }

        public static string DescriptionWithUnit(this DataSection instance)
        {
            String result = null;

            if (String.IsNullOrEmpty(instance.Description))
            {
                result = String.IsNullOrEmpty(instance.Unit) ? String.Empty : instance.Unit;
            }
            else
            {
                // A description of "Flow" with unit "m3" gives "Flow (m3)". With no description
                // only the unit is returned, and with neither the result is an empty string.
                result = instance.Description + (String.IsNullOrEmpty(instance.Unit) ? String.Empty : String.Format(" ({0})", instance.Unit));
            }

            return result;
        }

        /// <summary>
        /// Finds a substring between start token and end token.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="startToken"></param>
        /// <param name="endToken"></param>
        /// <returns></returns>
        public static String FindWithTokens(this StringBuilder instance, string startToken, string endToken)
        {
            String result = String.Empty;

            string searchString = instance.ToString();

            int startIndex = searchString.IndexOf(startToken, 0);

            if (startIndex != -1)
            {
                // The end token is searched only after the start token, so any hit lies past
                // startIndex. A result of -1 leaves the empty result.
                int endIndex = searchString.IndexOf(endToken, startIndex + startToken.Length);

                if (endIndex > startIndex)
                {
                    int beginOfDataIndex = startIndex + startToken.Length;

                    // The tokens themselves are excluded: "a[X]b" with "[" and "]" gives "X".
                    result = searchString.Substring(beginOfDataIndex, endIndex - beginOfDataIndex);
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces multiple occurencies of tag enclosed string.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="startToken"></param>
        /// <param name="endToken"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        public static StringBuilder ReplaceWithTokens(this StringBuilder instance, string startToken, string endToken, string newValue)
        {
            // Doing string manipulation with Strings, StringBuilders have terrible functions in C#!
            String stringWorkingData = instance.ToString();

            int currentPosition = 0, endIndex = 0;

            while ((currentPosition = stringWorkingData.IndexOf(startToken, currentPosition)) != -1)
            {
                endIndex = stringWorkingData.IndexOf(endToken, currentPosition + startToken.Length);

                if (endIndex > currentPosition)
                {
                    // The whole span, tokens included, becomes newValue: "a<x>b<y>c" with "<", ">"
                    // and "-" gives "a-b-c".
                    stringWorkingData = stringWorkingData.Substring(0, currentPosition) + newValue + stringWorkingData.Substring(endIndex + endToken.Length);
                    // Scanning resumes after the inserted text, so a start token inside newValue
                    // is not replaced again.
                    currentPosition += (newValue ?? String.Empty).Length;
                }
                else
                {
                    // A start token with no later end token is stepped over, and the search
                    // continues after it.
                    currentPosition += startToken.Length;
                }
            }

            return new StringBuilder(stringWorkingData);
        }

        /// <summary>
        /// Finds a Excel range between start “token” and end token.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="startToken"></param>
        /// <param name="endToken"></param>
        /// <param name="removeTokens"></param>
        /// <returns></returns>
        public static Range FindWithTokens(this Range instance, string startToken, string endToken, bool removeTokens)
        {
            Range result = null;

            Range startTokenRange = instance.Find(startToken);
            Range endTokenRange = instance.Find(endToken);

            // Both tokens must be found somewhere in the range. Otherwise the result stays null
            // and no cell is changed.
            if ((startTokenRange != null) && (endTokenRange != null))
            {
                if (removeTokens)
                {
                    startTokenRange.Replace(startToken, String.Empty);
                    endTokenRange.Replace(endToken, String.Empty);
                }

                // The returned block spans from the first cell of the start match to the first
                // cell of the end match.
                result = instance.Range(startTokenRange[1, 1], endTokenRange[1, 1]);
            }

            return result;
        }


        public static R GetAttributeValue<T, R>(this Enum instance, Func<T, R> expression)
            where T : Attribute
        {
            R result = default(R);

            // The member is looked up by the value's name. A value whose name matches no single
            // member gives an empty array, and indexing it throws. More than one T on the member
            // makes SingleOrDefault throw.
            T attribute = instance.GetType().GetMember(instance.ToString())[0].GetCustomAttributes(typeof(T), false).Cast<T>().SingleOrDefault();

            if (attribute != null)
            {
                result = expression(attribute);
            }

            return result;
        }
    }
}
