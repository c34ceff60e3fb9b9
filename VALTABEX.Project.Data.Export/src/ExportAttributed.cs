using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using ExcelApi = NetOffice.ExcelApi;

namespace VALTABEX.Project.Data.Export
{
    /// <summary>
    /// Base for exportable objects: public instance properties marked with ExportAttribute become
    /// template markup that is replaced with the property's current value.
    /// </summary>
    public class ExportAttributed
    {
        /// <summary>
        /// Keyed by the markup text, so two properties with the same markup leave only the last one
        /// found in the map.
        /// </summary>
        readonly Dictionary<string, ExportAttribute> _MarkupMap = new Dictionary<string, ExportAttribute>();

        public ExportAttributed()
        {
            PropertyInfo propInfo;
            object attribute;
            ExportAttribute exportAttribute;
            PropertyInfo[] propertyInfos = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var prop in propertyInfos)
            {
                object[] atts = prop.GetCustomAttributes(true);

                foreach (var att in atts)
                {
                    propInfo = prop;
                    attribute = att;
                    exportAttribute = attribute as ExportAttribute;

                    if (exportAttribute != null)
                    {
                        exportAttribute.BoundProperty = propInfo;

                        if (exportAttribute.IsRegex)
                        {
                            // Regex markup is assumed to start with two prefix characters before
                            // the name and to hold a '(' group; the part in between is the plain
                            // text searched for in spreadsheet cells.
                            exportAttribute.MarkupBaseName = exportAttribute.TemplateMarkup.Split('(')[0].Substring(2);
                        }

                        // The map is filled only here, so markup depends on the runtime type's
                        // properties when the object is built, not on later changes.
                        _MarkupMap[exportAttribute.TemplateMarkup] = exportAttribute;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every known markup in the builder in place and returns the same builder; a null
        /// property value is written as the literal text "null".
        /// </summary>
        public StringBuilder ReplaceMarkupWithValues(StringBuilder template, NumberFormatInfo commonNumberFormat)
        {
            foreach(KeyValuePair<string, ExportAttribute> markupPair in _MarkupMap)
            {
                object replacementValue = markupPair.Value.BoundProperty.GetValue(this, null);

                if (replacementValue == null)
                {
                    template.Replace(markupPair.Key, "null");
                    continue;
                }

                if (markupPair.Value.IsRegex)
                {
                    Regex regex;
                    // Prefers a ToString(string) on the value's own type so format text in the
                    // markup can be applied to it.
                    MethodInfo toStringMethodInfo = replacementValue.GetType().GetMethod("ToString", new Type[] { typeof(string) });

                    if (toStringMethodInfo == null)
                    {
                        // replacementValue type doesn't provide a ToString method that accepts a format string, let's see if there's an extension method available to format it.
                        toStringMethodInfo = typeof(ExtensionMethods).GetMethod("ToString", new Type[] { replacementValue.GetType(), typeof(string) } );
                    }

                    if (toStringMethodInfo != null)
                    {
                        // Found a method Info that can process the replacement value with a string. 
                        // Instantiate text format regex using the markup as the pattern.
                        regex = new Regex(markupPair.Key);

                        // Get a string that represents any format characters within the current templated form of the markup.
                        // Invoke the ToString method on the value using that format
                        // and assign its result to the template.
                        string formattedTemplate = regex.Replace(template.ToString(), match => MarkupEvaluator(match, replacementValue, toStringMethodInfo, commonNumberFormat));
                        // Regex.Replace works on a string, so the builder is cleared and refilled
                        // rather than edited in place.
                        template.Length = 0;
                        template.Append(formattedTemplate);
                    }
                    else
                    {
                        // No format-aware ToString exists, so the markup is replaced literally
                        // even though it is a pattern; a regex-shaped key will usually not occur
                        // verbatim in the text.
                        template.Replace(markupPair.Key, Convert.ToString(replacementValue));
                    }
                }
                else
                {
                    template.Replace(markupPair.Key, Convert.ToString(replacementValue));
                }
            }
            return template;
        }

        /// <summary>
        /// Spreadsheet form of the text replacement; edits cells of the range in place and returns
        /// the same range.
        /// </summary>
        public ExcelApi.Range ReplaceMarkupWithValues(ExcelApi.Range template, NumberFormatInfo commonNumberFormat)
        {
            foreach (KeyValuePair<string, ExportAttribute> markupPair in _MarkupMap)
            {
                object replacementValue = markupPair.Value.BoundProperty.GetValue(this, null);

                if (replacementValue == null)
                {
                    template.Cells.Replace(markupPair.Key, "null");
                    continue;
                }

                if (markupPair.Value.IsRegex)
                {
                    Regex regex;
                    string formattedCellValue;
                    MethodInfo toStringMethodInfo = replacementValue.GetType().GetMethod("ToString", new Type[] { typeof(string) });

                    if (toStringMethodInfo == null)
                    {
                        // replacementValue type doesn't provide a ToString method that accepts a format string, let's see if there's an extension method available to format it.
                        toStringMethodInfo = typeof(ExtensionMethods).GetMethod("ToString", new Type[] { replacementValue.GetType(), typeof(string) });
                    }

                    if (toStringMethodInfo != null)
                    {
                        // Found a method Info that can process the replacement value with a string. 
                        // Instantiate text format regex using the markup as the pattern.

                        ExcelApi.Range foundRange = template.Cells.Find(markupPair.Value.MarkupBaseName);
                        HashSet<string> visitedAddresses = new HashSet<string>();

                        while (foundRange != null && visitedAddresses.Add(foundRange.Address))
                        {
                            // Each cell holding the markup is reformatted in turn.
                            string cellValue = foundRange.Cells[(object)1, (object)1].Value.ToString();

                            regex = new Regex(markupPair.Key);

                            // Get a string that represents any format characters within the current templated form of the markup.
                            // Invoke the ToString method on the value using that format
                            // and assign its result to the template.
                            formattedCellValue = regex.Replace(cellValue, match => MarkupEvaluator(match, replacementValue, toStringMethodInfo, commonNumberFormat));

                            foundRange.Cells[(object)1, (object)1].Value = formattedCellValue;

                            foundRange = template.Cells.FindNext(foundRange);
                        }
                    }
                    else
                    {
                        template.Cells.Replace(markupPair.Key, Convert.ToString(replacementValue));
                    }
                }
                else
                {
                    template.Cells.Replace(markupPair.Key, Convert.ToString(replacementValue));
                }
            }
            return template;
        }
        /// <summary>
        /// Formats one regex match; the "formatStr" named group in the markup pattern carries the
        /// format text, which is empty when the group is missing or did not match.
        /// </summary>
        String MarkupEvaluator(Match match, object value, MethodInfo toStringMethodInfo, NumberFormatInfo commonNumberFormat)
        {
            string replacementValue = string.Empty;
            string formatStringScrub = match.Groups["formatStr"].Value;

            // Two parameters means the static extension method was found, so it is invoked with a
            // null target and the value passed first.
            if (toStringMethodInfo.GetParameters().Length == 2)
            {
                // Formatting is determined by either a DateTimeFormat string or a NumberFormat string parameter.
                replacementValue = toStringMethodInfo.Invoke(null, new Object[] { value, formatStringScrub }) as string;
            }
            else
            {
                if (string.IsNullOrEmpty(formatStringScrub))
                {
                    // no formatting was specified by marker text. Use conversion with our standard NumberFormat to ensure consistency between locals.
                    replacementValue = Convert.ToString(value, commonNumberFormat);
                }
                else
                {
                    // Unlikely scenario, but we'll allow conversion handling to occur on the Object base ToString method using the format string.
                    replacementValue = toStringMethodInfo.Invoke(value, new Object[] { formatStringScrub }) as string;
                }
            }
            return replacementValue;
        }
    }
}
