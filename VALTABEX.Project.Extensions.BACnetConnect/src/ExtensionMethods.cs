/*
 * Collects the extension helpers the connector shares: string and date formatting, parsing and
 * formatting of accepted instance ranges, JSON array conversion, byte framing for TCP messages,
 * gzip-plus-Base64 string packing, BACnet object and property lookup, and reading and writing
 * settings in the assembly's .config file. Most methods are stateless. The exceptions are the two
 * static address caches behind GetByAddress, which live for the whole process. The settings
 * readers reload the config file from disk on every call. SetSettingsValue changes only the
 * XDocument in memory, so the caller must save it.
 */
namespace VALTABEX.Project.Extensions.BACnetConnect
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;

    using Newtonsoft.Json.Linq;
    using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine;
    using VALTABEX.Project.Extensions.BACnetConnect.Properties;

    using com.scadaengine.bacnet;

    public static class ExtensionMethods
    {

        #region External Extensions

        /// <summary>
        /// Repairs text where UTF-8 bytes of German umlauts and ß were read as single-byte
        /// characters. A 'Ã' (0xC3) is dropped and the character after it is mapped, so "Ã¤"
        /// becomes "ä". A follower not in the table is appended without its 'Ã'. Strings with no
        /// 'Ã' are returned unchanged without building a copy.
        /// </summary>
        public static string FixForUtf8(this string instance)
        {
            if (string.IsNullOrEmpty(instance) || instance.IndexOf("Ã") == -1)
            {
                return instance;
            }

            var sb = new StringBuilder();
            bool skipOne = false;
            for (int i = 0; i < instance.Length; i++)
            {
                if (skipOne)
                {
                    skipOne = false;
                    switch (instance[i])
                    {
                        case 'Ÿ':
                            sb.Append("ß");
                            break;
                        case '„':
                            sb.Append("Ä");
                            break;
                        case '–':
                            sb.Append("Ö");
                            break;
                        case 'œ':
                            sb.Append("Ü");
                            break;
                        case '¤':
                            sb.Append("ä");
                            break;
                        case '¶':
                            sb.Append("ö");
                            break;

                        case '¼':
                            sb.Append("ü");
                            break;
                        default:
                            sb.Append(instance[i]);
                            break;
                    }

                    continue;
                }

                // Sets the flag so that the next character goes through the mapping switch above
                // instead of being appended directly.
                if (instance[i] == 0xc3)
                {
                    skipOne = true;
                    continue;
                }

                sb.Append(instance[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Local and Unspecified kinds are both converted with ToUniversalTime, which treats
        /// Unspecified as local time. The output has whole seconds only and ends in 'Z'.
        /// </summary>
        public static string ToIso8601String(this DateTime instance)
        {
            var source = instance.Kind == DateTimeKind.Utc ? instance : instance.ToUniversalTime();
            return source.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        /// <summary>
        /// Only the exact string "application/json" gains the charset. Any other value, including
        /// one that already has parameters, is returned as it is.
        /// </summary>
        public static string MimeTypeJsonCharsetUtf8(this string instance)
        {
            return instance == "application/json" ? "application/json; charset=utf-8" : instance;
        }

        /// <summary>
        /// Returns a new sorted array using the default culture-aware string comparison. The input
        /// array is left in its original order.
        /// </summary>
        public static string[] Sort(this string[] instance)
        {
            return instance.OrderBy(s => s).ToArray();
        }

        /// <summary>
        /// Cuts at the last separator: "a/b/c" with '/' gives "a/b". With no separator present, the
        /// whole string is returned.
        /// </summary>
        public static string RemoveLastSegment(this string instance, char separator)
        {
            var index = instance.LastIndexOf(separator);
            return index == -1 ? instance : instance.Substring(0, index);
        }

        /// <summary>
        /// Counterpart of RemoveLastSegment: "a/b/c" with '/' gives "c", and a string without the
        /// separator comes back whole.
        /// </summary>
        public static string GetLastSegment(this string instance, char separator)
        {
            var index = instance.LastIndexOf(separator);
            return index == -1 ? instance : instance.Substring(index + 1);
        }

        /// <summary>
        /// Negative borders mean "open": a negative low becomes 0 and a negative high becomes
        /// SimpleBACnetDevice.MaxInstance. So the range -1..-1 accepts every value from 0 to
        /// MaxInstance, and both borders are inclusive.
        /// </summary>
        public static bool WithinAcceptedRange(this int instance, int lowBorder, int highBorder)
        {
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
        /// True if any range accepts the value. An empty array accepts nothing.
        /// </summary>
        public static bool WithinAcceptedRanges(this int instance, AcceptRange[] ranges)
        {
            var matchingRanges = ranges.Where(range => instance.WithinAcceptedRange(range.LowLimit, range.HighLimit));
            return matchingRanges.Count() > 0;
        }

        /// <summary>
        /// Splits on commas and lets the AcceptRange constructor parse each piece. ToRangesString
        /// below joins them back the same way.
        /// </summary>
        public static AcceptRange[] ToAcceptRanges(this string instance)
        {
            var ranges = instance.Split(',');
            var acceptRanges = ranges.Select(range => new AcceptRange(range));
            return acceptRanges.ToArray();
        }

        public static string ToRangesString(this AcceptRange[] instance)
        {
            var stringRanges = instance.Select(range => range.ToString());
            return String.Join(",", stringRanges);
        }

        /// <summary>
        /// A null reference counts as empty. For sequences that are not collections, Count()
        /// enumerates them fully.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> instance)
        {
            return instance == null || instance.Count() == 0;
        }

        #endregion External Extensions


        #region Internal Extensions

        /// <summary>
        /// A plain cast: reference types must be compatible, and boxed values must unbox to exactly
        /// T, or an InvalidCastException is thrown.
        /// </summary>
        internal static T AsType<T>(this object instance)
        {
            return (T) instance;
        }

        /// <summary>
        /// Converts tokens to plain CLR values. Integers and floats both become double, so 3
        /// becomes 3.0, and dates become DateTime. Other token types go through
        /// Value&lt;object&gt;.
        /// </summary>
        internal static List<object> ToList(this JArray instance)
        {
            var list = new List<object>(instance.Count);
            foreach (JToken arrayItem in instance)
            {
                object value = null;
                switch (arrayItem.Type)
                {
                    case JTokenType.Boolean:
                        value = arrayItem.Value<bool>();
                        break;
                    case JTokenType.Date:
                        value = arrayItem.Value<DateTime>();
                        break;
                    case JTokenType.Integer:
                    case JTokenType.Float:
                        value = arrayItem.Value<double>();
                        break;
                    case JTokenType.String:
                        value = arrayItem.Value<string>();
                        break;
                    default:
                        value = arrayItem.Value<object>();
                        break;
                }

                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Lazily cuts a sequence into lists of size items, with a shorter list at the end for the
        /// remainder: 5 items in sets of 2 give [2, 2, 1]. A size of 0 never matches the count
        /// after an Add, so everything ends up in one list. Each yielded list is a fresh instance,
        /// so callers can keep it.
        /// </summary>
        public static IEnumerable<List<T>> InSetsOf<T>(this IEnumerable<T> source, int size)
        {
            var accum = new List<T>(size);
            foreach (var item in source)
            {
                accum.Add(item);
                if (accum.Count == size)
                {
                    yield return accum;
                    accum = new List<T>(size);
                }
            }

            if (accum.Any())
            {
                yield return accum;
            }
        }

        /// <summary>
        /// Reads each token with Value&lt;string&gt;, keeping the array order.
        /// </summary>
        internal static string[] ToStringArray(this JArray instance)
        {
            var list = new List<string>(instance.Count);
            foreach (JToken arrayItem in instance)
            {
                var value = arrayItem.Value<string>();
                list.Add(value);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Concatenates the arrays in argument order into one buffer sized to their total length.
        /// </summary>
        internal static byte[] CombineArrays(params byte[][] arrays)
        {
            var result = new byte[arrays.Sum(array => array.Length)];
            var offset = 0;
            foreach (var array in arrays)
            {
                Buffer.BlockCopy(array, 0, result, offset, array.Length);
                offset += array.Length;
            }

            return result;
        }

        /// <summary>
        /// Frames a message as a 4-byte big-endian prefix holding the string's Length, followed by
        /// the string encoded with Encoding.Default. The reverse on little-endian machines makes
        /// the prefix network byte order.
        /// </summary>
        internal static byte[] ToTCPMessageByteArray(this string instance)
        {
            var bytes = BitConverter.GetBytes(instance.Length);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return CombineArrays(bytes, Encoding.Default.GetBytes(instance));
        }

        /// <summary>
        /// Returns false when the poll reports the socket readable with no data waiting, or when
        /// the socket throws a SocketException.
        /// </summary>
        public static bool IsConnected(this Socket instance)
        {
            try
            {
                // Poll with a 1-microsecond timeout reports readable both when data is waiting and
                // when the peer has closed. Zero available bytes singles out the closed case.
                return !(instance.Poll(1, SelectMode.SelectRead) && instance.Available == 0);
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies a rectangular array row by row into new independent row arrays of equal length.
        /// </summary>
        internal static T[][] ToJaggedArray<T>(this T[,] instance)
        {
            int numRows = instance.GetLength(0);
            int numCols = instance.GetLength(1);

            T[][] result = new T[numRows][];

            for (int rowIndex = 0; rowIndex < numRows; rowIndex++)
            {
                result[rowIndex] = new T[numCols];

                for (int colIndex = 0; colIndex < numCols; colIndex++)
                {
                    result[rowIndex][colIndex] = instance[rowIndex, colIndex];
                }
            }

            return result;
        }

        /// <summary>
        /// The column count is the longest row, and shorter rows leave default(T) in their trailing
        /// cells. An empty outer array makes Max throw InvalidOperationException.
        /// </summary>
        internal static T[,] ToMultiArray<T>(this T[][] instance)
        {
            int numRows = instance.Length;
            int numCols = instance.Select(arr => arr.Length).Max();

            T[,] result = new T[numRows, numCols];

            for (int rowIndex = 0; rowIndex < numRows; rowIndex++)
            {
                int arrColCount = instance[rowIndex].Length;
                for (int colIndex = 0; colIndex < arrColCount; colIndex++)
                {
                    result[rowIndex, colIndex] = instance[rowIndex][colIndex];
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the remaining stream content in 16 KB chunks until Read returns 0. A null stream
        /// gives an empty array only when handleNullStream is true.
        /// </summary>
        internal static byte[] ReadAllBytes(this Stream instance, bool handleNullStream)
        {
            if (instance == null && handleNullStream)
            {
                return new byte[0];
            }

            var buffer = new byte[16 * 1024];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = instance.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }

        internal static byte[] ReadAllBytes(this Stream instance)
        {
            return instance.ReadAllBytes(false);
        }

        /// <summary>
        /// Output format: Base64 of a 4-byte prefix holding the UTF-8 byte count (BitConverter
        /// machine byte order), then the gzip data. Decompress relies on that prefix to size its
        /// buffer.
        /// </summary>
        internal static string Compress(this string instance)
        {
            if (string.IsNullOrEmpty(instance))
            {
                return string.Empty;
            }

            var inputBytes = Encoding.UTF8.GetBytes(instance);

            using (var outputStream = new MemoryStream())
            {
                // leaveOpen is true so that disposing the gzip stream flushes its final block
                // while the MemoryStream stays readable afterwards.
                using (var gzipStream = new GZipStream(outputStream, CompressionMode.Compress, true))
                {
                    gzipStream.Write(inputBytes, 0, inputBytes.Length);
                }

                outputStream.Position = 0;

                var outputBytes = new byte[outputStream.Length];
                outputStream.Read(outputBytes, 0, outputBytes.Length);

                var outputBytesWithLength = new byte[outputBytes.Length + 4];
                Buffer.BlockCopy(outputBytes, 0, outputBytesWithLength, 4, outputBytes.Length);
                Buffer.BlockCopy(BitConverter.GetBytes(inputBytes.Length), 0, outputBytesWithLength, 0, 4);

                return Convert.ToBase64String(outputBytesWithLength);
            }
        }

        /// <summary>
        /// Reverses Compress. It reads the length prefix, feeds the rest to gzip, and reads until
        /// the announced number of bytes is filled or the stream ends. The result is decoded as
        /// UTF-8.
        /// </summary>
        internal static string Decompress(this string instance)
        {
            if (string.IsNullOrEmpty(instance))
            {
                return string.Empty;
            }

            var inputBytes = Convert.FromBase64String(instance);

            using (var inputStream = new MemoryStream())
            {
                // BitConverter reads the prefix in machine byte order, matching how Compress wrote
                // it.
                var length = BitConverter.ToInt32(inputBytes, 0);

                inputStream.Write(inputBytes, 4, inputBytes.Length - 4);

                var outputBytes = new byte[length];

                inputStream.Position = 0;

                using (var gzipStream = new GZipStream(inputStream, CompressionMode.Decompress))
                {
                    var totalRead = 0;
                    int read;
                    while (totalRead < outputBytes.Length &&
                           (read = gzipStream.Read(outputBytes, totalRead, outputBytes.Length - totalRead)) > 0)
                    {
                        totalRead += read;
                    }
                }

                return Encoding.UTF8.GetString(outputBytes);
            }
        }

        /// <summary>
        /// Empty pieces are dropped: "a,,b" split on "," gives ["a", "b"].
        /// </summary>
        internal static string[] Split(this string instance, string delimiter)
        {
            return instance.Split(new[] {delimiter}, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Lazy filter, so it is evaluated each time the result is enumerated.
        /// </summary>
        internal static IEnumerable<SimpleBACnetObject> GetByType(this List<SimpleBACnetObject> instance,
                                                                  BACnetObjectType objectType)
        {
            return
                instance.Where(
                    sbo => sbo.ObjectType == objectType);
        }

        /// <summary>
        /// First property with that identifier, or null if none has it.
        /// </summary>
        internal static SimpleBACnetProperty GetByIdentifier(this List<SimpleBACnetProperty> instance,
                                                             BACnetPropertyIdentifier identifier)
        {
            return instance.Where(sbp => sbp.PropertyIdentifier == identifier).FirstOrDefault();
        }

        /// <summary>
        /// Static cache keyed only by address and shared by every dictionary passed to
        /// GetByAddress. Once an address has been found, it is answered from here without looking
        /// at the dictionary again.
        /// </summary>
        private static ConcurrentDictionary<string, SimpleBACnetProperty> addressedPropertyCache =
            new ConcurrentDictionary<string, SimpleBACnetProperty>();

        /// <summary>
        /// Linear scan over the dictionary values by Address, not by key. Only found properties are
        /// cached, so a miss scans again on every call.
        /// </summary>
        internal static SimpleBACnetProperty GetByAddress(
            this ConcurrentDictionary<string, SimpleBACnetProperty> instance, string address)
        {
            if (addressedPropertyCache.ContainsKey(address))
            {
                return addressedPropertyCache[address];
            }

            var whereResult = instance.Values.Where(sbp => sbp.Address == address);
            var sbpResult = whereResult.FirstOrDefault();

            if (sbpResult != null)
            {
                addressedPropertyCache[address] = sbpResult;
            }

            return sbpResult;
        }

        /// <summary>
        /// Same scheme as the property cache, for objects, shared across all calls for the life of
        /// the process.
        /// </summary>
        private static ConcurrentDictionary<string, SimpleBACnetObject> addressedObjectCache =
            new ConcurrentDictionary<string, SimpleBACnetObject>();

        /// <summary>
        /// Same lookup as the property overload: it scans the values for a matching Address and
        /// caches hits only.
        /// </summary>
        internal static SimpleBACnetObject GetByAddress(this ConcurrentDictionary<string, SimpleBACnetObject> instance,
                                                        string address)
        {
            if (addressedObjectCache.ContainsKey(address))
            {
                return addressedObjectCache[address];
            }

            var whereResult = instance.Values.Where(sbo => sbo.Address == address);
            var sboResult = whereResult.FirstOrDefault();

            if (sboResult != null)
            {
                addressedObjectCache[address] = sboResult;
            }

            return sboResult;
        }

        /// <summary>
        /// Treats a date as usable only when both month and day are above zero.
        /// </summary>
        internal static bool IsValid(this CBACnetDate instance)
        {
            return instance.GetMonth() > 0 && instance.GetDay() > 0;
        }

        /// <summary>
        /// A BACnet/IP MAC address (IP address and port) as "a.b.c.d:port"; any other length
        /// gives an empty string.
        /// </summary>
        internal static string ToLocationString(this byte[] instance)
        {
            string result = string.Empty;
            if (instance != null && instance.Length == 6)
            {
                var arrPort = (instance[4] << 8) + instance[5];
                result = string.Format(@"{0}.{1}.{2}.{3}:{4}", instance[0], instance[1], instance[2], instance[3], arrPort);
            }
            return result;
        }

        /// <summary>
        /// Finds the value element of the setting whose name attribute matches, inside
        /// applicationSettings under the section named after Extension.Namespace plus
        /// ".Properties.Settings". The first match is converted to T with Convert.ChangeType, and
        /// if there is no match, defaultValue is returned.
        /// </summary>
        internal static T GetSettingsValue<T>(this XDocument configFile, string elementName, T defaultValue)
        {
            // This will not work for nested values!!!
            var currentSetting =
                configFile
                    .Descendants("applicationSettings")
                        .Descendants(Extension.Namespace + ".Properties.Settings")
                            .Descendants("setting")
                                .Where(setting => setting.Attribute("name").Value == elementName)
                                    .Select(setting => setting.Descendants("value").First());

            return currentSetting.Count() > 0
                       ? (T) Convert.ChangeType(currentSetting.First().Value, typeof (T))
                       : defaultValue;
        }

        /// <summary>
        /// Loads the config file next to the executing assembly on every call, so edits made on
        /// disk are picked up without a restart.
        /// </summary>
        internal static string ReadString(this Settings instance, string settingName, string defaultValue)
        {
            var configFile = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            return configFile.GetSettingsValue(settingName, defaultValue);
        }

        /// <summary>
        /// Meant for array settings: collects the text of every "string" element under the matched
        /// value. If none is found, defaultValue is returned.
        /// </summary>
        internal static string[] ReadStringArray(this Settings instance, string settingName, string[] defaultValue)
        {
            // This will not work for nested values!!!
            var configFile = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            var currentSetting =
                configFile
                    .Descendants("applicationSettings")
                        .Descendants(Extension.Namespace + ".Properties.Settings")
                            .Descendants("setting")
                                .Where(setting => setting.Attribute("name").Value == settingName)
                                    .Select(setting => setting.Descendants("value").First());

            var values = currentSetting
                            .Descendants("string")
                            .Select(item => item.Value);

            return values.Count() > 0 ? values.ToArray() : defaultValue;
        }

        /// <summary>
        /// Reloads the config file and converts the setting to int, or returns defaultValue when it
        /// is absent.
        /// </summary>
        internal static int ReadNumber(this Settings instance, string settingName, int defaultValue)
        {
            var configFile = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            return configFile.GetSettingsValue(settingName, defaultValue);
        }

        /// <summary>
        /// Reloads the config file and converts the setting to bool, or returns defaultValue when
        /// it is absent.
        /// </summary>
        internal static bool ReadBool(this Settings instance, string settingName, bool defaultValue)
        {
            var configFile = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            return configFile.GetSettingsValue(settingName, defaultValue);
        }

        /// <summary>
        /// Updates the first matching value element in memory only; nothing here saves the
        /// document. A missing setting is created only when createIfMissing is true, otherwise the
        /// method returns false.
        /// </summary>
        internal static bool SetSettingsValue<T>(this XDocument configFile, string elementName, T newValue, bool createIfMissing)
        {
            // This will not work for nested values!!!
            var returnValue = true;

            var currentSetting =
                configFile
                    .Descendants("applicationSettings")
                        .Descendants(Extension.Namespace + ".Properties.Settings")
                            .Descendants("setting")
                                .Where(setting => setting.Attribute("name").Value == elementName)
                                    .Select(setting => setting.Descendants("value").First());

            if (currentSetting.Count() > 0)
            {
                currentSetting.First().SetValue(newValue);
            }
            else if (createIfMissing)
            {
                // Builds a setting element with an empty value child and adds it to the first
                // settings section, so that the lookup above can find it.
                var settingElement = new XElement("setting",
                                                  new XAttribute("name", elementName),
                                                  new XAttribute("serializeAs", "String"));

                settingElement.Add(new XElement("value"));
                configFile.Descendants("applicationSettings")
                    .Descendants(Extension.Namespace + ".Properties.Settings")
                        .FirstOrDefault()
                            .Add(settingElement);

                // Runs again with createIfMissing false so that the new element is filled by the
                // normal update path and cannot be created twice.
                returnValue = configFile.SetSettingsValue(elementName, newValue, false);
            }
            else
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Default overload that creates the setting when it is missing.
        /// </summary>
        internal static bool SetSettingsValue<T>(this XDocument configFile, string elementName, T newValue)
        {
            return configFile.SetSettingsValue(elementName, newValue, true);
        }

        #endregion Internal Extensions
    }
}
