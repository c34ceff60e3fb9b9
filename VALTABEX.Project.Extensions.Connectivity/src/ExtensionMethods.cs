using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace VALTABEX.Project.Extensions.Connectivity
{
    /// <summary>
    /// Stateless helpers. Methods without an explicit null check throw when the instance is null.
    /// </summary>
    public static class ExtensionMethods
    {

        /// <summary>
        /// Determines if the instance's value is equal to at least on of the comparands' values.
        /// </summary>
        /// <param name="instance">The instance to check.</param>
        /// <param name="comparands">The elements of this object [param] are used for comparison.</param>
        /// <returns><see langword="true"/> if any of the comparands is equal to the instance, otherwise <see langword="false"/>.</returns>
        public static bool EqualsAny(this object instance, params object[] comparands)
        {
            // A null instance throws NullReferenceException, and an empty comparand list returns
            // false. Equality uses instance.Equals, so a boxed 1 does not equal 1L.
            foreach (object comparand in comparands) { if (instance.Equals(comparand)) { return true; } }
            return false;
        }

        /// <summary>
        /// Determines if the instance contains any of the substring elements of the <see cref="IEnumerable{String}"/> lookups.
        /// </summary>
        /// <param name="instance">The string to check.</param>
        /// <param name="lookups">The enumerable containing the substrings to check if the <paramref name="instance"/> contains any of.</param>
        /// <returns><see langword="true"/> if any of the substrings is contained in the <paramref name="instance"/>, otherwise <see langword="false"/>.</returns>
        public static bool ContainsAny(this string instance, IEnumerable<string> lookups)
        {
            // An empty string among the lookups always matches, because every string contains the
            // empty string. String.Contains compares ordinally.
            foreach (string lookup in lookups) { if (instance.Contains(lookup)) { return true; } }
            return false;
        }

        /// <summary>
        /// Determines if the instance's starts with any of the substrings contained in the lookup.
        /// </summary>
        /// <param name="instance">The string to check.</param>
        /// <param name="lookups">The enumerable containing the starting strings to check if the <paramref name="instance"/> starts with any of.</param>
        /// <returns><see langword="true"/> if any of the strings in lookup is the start of the instance, otherwise <see langword="false"/>.</returns>
        public static bool StartsWithAny(this string instance, IEnumerable<string> lookups)
        {
            // StartsWith(string) is culture-sensitive here, unlike Contains above. An empty lookup
            // matches every instance.
            foreach (string lookup in lookups) { if (instance.StartsWith(lookup)) { return true; } }
            return false;
        }

        /// <summary>
        /// Removes the quotation marks from the beginning and end of a string.
        /// </summary>
        /// <param name="instance">The string to parse.</param>
        /// <returns>The unquoted string.</returns>
        public static string UnQuote(this string instance)
        {
            // The length check stops a lone quote character from counting as both the opening and
            // the closing quote. Only one pair is stripped, so "\"\"a\"\"" becomes "\"a\"".
            // Half-quoted input comes back unchanged.
            if (string.IsNullOrEmpty(instance) || instance.Length < 2 || !instance.StartsWith("\"") || !instance.EndsWith("\"")) { return instance; }
            return instance.Substring(1, instance.Length - 2);
        }

        /// <summary>
        /// Return <see langword="true"/> if a method with the given name is defined for this object. Handles ambiguous matches.
        /// </summary>
        /// <param name="instance">The object to check.</param>
        /// <param name="methodName">The name of the method to check for.</param>
        /// <returns><see langword="true"/> if a method with the given name is defined for this object.</returns>
        public static bool HasMethod(this object instance, string methodName)
        {
            // Overloads make GetMethod throw AmbiguousMatchException. That still proves a method
            // of that name exists, so the result is true.
            try
            {
                Type type = instance.GetType();
                // GetMethod without binding flags searches only public instance and static
                // methods, so a private method reports false.
                return type.GetMethod(methodName) != null;
            }
            catch(System.Reflection.AmbiguousMatchException) { return true; }
        }

        /// <summary>
        /// Returns a numeric (1 or 0) literal of <paramref name="instance"/>.
        /// </summary>
        /// <param name="instance">The value to converted to its numeric literal representation.</param>
        /// <returns>1 for <see langword="true"/> and 0 for <see langword="false"/>.</returns>
        public static string ToNumericLiteral(this bool instance) { return instance ? "1" : "0"; }

        /// <summary>
        /// Returns an indication whether the instance of type <see cref="String"/> has the value "false" or a numeric representation that is equal to zero.
        /// </summary>
        /// <param name="instance">The <see cref="String"/> to check.</param>
        /// <returns><see langword="false"/> if the <see cref="String"/> instance has the value "false" or a numeric representation that is equal 
        /// to zero. Otherwise <see langword="true"/>.</returns>
        public static bool ToBoolean(this string instance)
        {
            // Null and empty count as false, the same as "false" and zero.
            if (string.IsNullOrEmpty(instance)) { return false; }
            // The comparison ignores case, so "FALSE" is false. Any other word, such as "no", is
            // true.
            if (instance.ToLower() == "false") { return false; }
            double value;
            // Parsing uses the current culture. "0", "0.0" and "-0" are all false, while
            // unparseable text like "off" falls through to true.
            if (double.TryParse(instance, out value) && value  == 0) { return false; }
            return true;
        }

        /// <summary>
        /// Casts the object to the passed type (fails if not intact).
        /// </summary>
        /// <typeparam name="T">The type to be cast as.</typeparam>
        /// <param name="instance">The instance of object to be cast.</param>
        /// <returns>The object as the requested type.</returns>
        public static T AsType<T>(this Object instance) { return (T)instance; }

        /// <summary>
        /// Combines an arbitrary number of arrays.
        /// </summary>
        /// <param name="arrays">The arrays to be combined.</param>
        /// <returns>The array combining all arrays.</returns>
        public static byte[] CombineArrays(params byte[][] arrays)
        {
            // A null element throws when its length is read. Example: {1,2} and {3} give {1,2,3}.
            byte[] combinedArray = new byte[arrays.Sum(array => array.Length)];
            int copyOffset = 0;
            foreach (byte[] sourceArray in arrays)
            {
                // copyOffset is the sum of the lengths already copied, so the parts keep their
                // argument order.
                Buffer.BlockCopy(sourceArray, 0, combinedArray, copyOffset, sourceArray.Length);
                copyOffset += sourceArray.Length;
            }
            return combinedArray;
        }

        /// <summary>
        /// Compresses a <see cref="String"/> using a <see cref="GZipStream"/> and encodes the result using Base64.
        /// </summary>
        /// <param name="instance">The <see cref="String"/> to compress.</param>
        /// <returns>The compressed instance.</returns>
        public static string Compress(this string instance)
        {
            // Empty input gives an empty string instead of a header-only payload, and Decompress
            // maps it back to empty.
            if (string.IsNullOrEmpty(instance)) { return string.Empty; }
            var uncompressedBytes = Encoding.UTF8.GetBytes(instance);
            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen keeps memoryStream usable after the GZipStream is disposed. Disposing
                // it is what flushes the gzip footer, so the read below must come after this using
                // block.
                using (var stream = new GZipStream(memoryStream, CompressionMode.Compress, true)) { stream.Write(uncompressedBytes, 0, uncompressedBytes.Length); }
                memoryStream.Position = 0;
                var compressedBytes = new byte[memoryStream.Length];
                memoryStream.Read(compressedBytes, 0, compressedBytes.Length);
                // Layout: a 4-byte uncompressed length in platform byte order, then the gzip data.
                // The prefix counts UTF-8 bytes, not characters, so "ä" gives 2. On little-endian
                // hardware, 3 bytes give 03 00 00 00. Unlike the TCP framing below, this prefix is
                // not reversed.
                var resultBytes = new byte[compressedBytes.Length + 4];
                Buffer.BlockCopy(compressedBytes, 0, resultBytes, 4, compressedBytes.Length);
                Buffer.BlockCopy(BitConverter.GetBytes(uncompressedBytes.Length), 0, resultBytes, 0, 4);
                return Convert.ToBase64String(resultBytes);
            }
        }

        /// <summary>
        /// Decompresses a <see cref="String"/> that was previously compressed using a <see cref="GZipStream"/> and Base64-encoding. 
        /// </summary>
        /// <param name="instance">The <see cref="String"/> to decompress.</param>
        /// <returns>The decompressed instance.</returns>
        /// <remarks>This is an improvement from what found here: http://stackoverflow.com/questions/7343465/compression-decompression-string-with-c-sharp.</remarks>
        public static string Decompress(this string instance)
        {
            if (string.IsNullOrEmpty(instance)) { return string.Empty; }
            // The decoded bytes carry the 4-byte prefix written by Compress, as in the byte[]
            // overload, which that prefix alone sizes.
            return Encoding.UTF8.GetString(Convert.FromBase64String(instance).Decompress());
        }

        /// <summary>
        /// Compresses a <see cref="Byte[]"/> using a <see cref="GZipStream"/>.
        /// </summary>
        /// <param name="instance">The <see cref="Byte[]"/> to compress.</param>
        /// <returns>The compressed instance.</returns>
        public static byte[] Compress(this byte[] instance)
        {
            // Same layout as the string overload, minus the Base64 step: a 4-byte uncompressed
            // length, then the gzip data. A null array throws.
            using (var memoryStream = new MemoryStream())
            {
                using (var stream = new GZipStream(memoryStream, CompressionMode.Compress, true)) { stream.Write(instance, 0, instance.Length); }
                memoryStream.Position = 0;
                var buffer = new byte[memoryStream.Length];
                memoryStream.Read(buffer, 0, buffer.Length);
                var combinedArray = new byte[buffer.Length + 4];
                Buffer.BlockCopy(buffer, 0, combinedArray, 4, buffer.Length);
                Buffer.BlockCopy(BitConverter.GetBytes(instance.Length), 0, combinedArray, 0, 4);
                return combinedArray;
            }
        }

        /// <summary>
        /// Decompresses a <see cref="Byte[]"/> that was previously compressed using a <see cref="GZipStream"/>. 
        /// </summary>
        /// <param name="instance">The <see cref="Byte[]"/> to decompress.</param>
        /// <returns>The decompressed instance.</returns>
        /// <remarks>This is an improvement from what found here: http://stackoverflow.com/questions/7343465/compression-decompression-string-with-c-sharp.</remarks>
        public static byte[] Decompress(this byte[] instance)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Expects the layout from Compress(byte[]). Input shorter than 4 bytes makes
                // BitConverter throw ArgumentException.
                var dataLength = BitConverter.ToInt32(instance, 0);
                memoryStream.Write(instance, 4, instance.Length - 4);
                var buffer = new byte[dataLength];
                memoryStream.Position = 0;
                using (var stream = new GZipStream(memoryStream, CompressionMode.Decompress)) { int offset = 0, read; while (offset < buffer.Length && (read = stream.Read(buffer, offset, buffer.Length - offset)) > 0) { offset += read; } }
                return buffer;
            }
        }

        /// <summary>
        /// Gets the escaped <see cref="Assembly.CodeBase"/> of an <see cref="Assembly"/>.
        /// </summary>
        /// <param name="instance">The <see cref="Assembly"/> to get the code base from.</param>
        /// <returns>The escaped <see cref="Assembly.CodeBase"/>.</returns>
        public static string EscapedCodeBase(this Assembly instance)
        {
            // A null assembly gives an empty string instead of throwing.
            if (instance == null) { return string.Empty; }
            StringBuilder encodedString = new StringBuilder(instance.CodeBase);
            // Percent must be escaped first. Escaping it later would turn the "%" of every earlier
            // escape into "%25", so "#" would become "%2523".
            encodedString.Replace("%", "%25");
            encodedString.Replace("!", "%21");
            // Only these reserved characters are escaped. Spaces and other characters stay as
            // CodeBase gives them.
            encodedString.Replace("#", "%23");
            encodedString.Replace("$", "%24");
            encodedString.Replace("&", "%26");
            encodedString.Replace("(", "%28");
            encodedString.Replace(")", "%29");
            encodedString.Replace(";", "%3B");
            encodedString.Replace("=", "%3D");
            encodedString.Replace("@", "%40");
            encodedString.Replace("[", "%5B");
            encodedString.Replace("]", "%5D");
            encodedString.Replace("{", "%7B");
            encodedString.Replace("}", "%7D");
            return encodedString.ToString();
        }

        /// <summary>
        /// Fixes UTF-8 characters that are not included in the string type but in the other properties of <see cref="ConnectionStringBuilder"/>.
        /// </summary>
        /// <param name="instance">The string containing those unsupported characters.</param>
        /// <returns>The fixed string.</returns>
        public static string FixForUtf8(this string instance)
        {
            // 'Ã' (U+00C3) is how the lead byte 0xC3 of a two-byte UTF-8 sequence appears when
            // UTF-8 text is read as Windows-1252. Input without it is returned as is.
            if (string.IsNullOrEmpty(instance) || instance.IndexOf("Ã") == -1) { return instance; }
            StringBuilder builder = new StringBuilder();
            bool ignoreNext = false;
            for (int i = 0; i < instance.Length; i++)
            {
                // The character after 'Ã' is mapped back to the letter it encodes. For example,
                // "Ã¤" becomes "ä" and "ÃŸ" becomes "ß".
                if (ignoreNext)
                {
                    ignoreNext = false;
                    switch (instance[i])
                    {
                        case 'Ÿ':
                            builder.Append("ß");
                            break;
                        case '„':
                            builder.Append("Ä");
                            break;
                        case '–':
                            builder.Append("Ö");
                            break;
                        case 'œ':
                            builder.Append("Ü");
                            break;
                        case '¤':
                            builder.Append("ä");
                            break;
                        case '¶':
                            builder.Append("ö");
                            break;
                        case '¼':
                            builder.Append("ü");
                            break;
                        // An unmapped follower is kept but its 'Ã' is dropped, so "Ãx" becomes
                        // "x".
                        default:
                            builder.Append(instance[i]);
                            break;
                    }
                }
                else
                {
                    // 195 is the code of 'Ã'. A trailing 'Ã' with nothing after it is dropped.
                    if (instance[i] == 195) { ignoreNext = true; }
                    else { builder.Append(instance[i]); }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Creates subsets inside an enumerable.
        /// </summary>
        /// <typeparam name="T">The type of objects in the enumerable.</typeparam>
        /// <param name="source">The enumerable to be split apart by the new enumerables elements.</param>
        /// <param name="size">The maximum size of the new enumeration elements.</param>
        /// <returns>A new enumerable containing the subsets.</returns>
        public static IEnumerable<List<T>> InSetsOf<T>(this IEnumerable<T> source, int size)
        {
            // Store the current subset to be returned under construction.
            List<T> currentSubset = new List<T>(size);

            // Iterate the source collection
            using (IEnumerator<T> sourceAsEnumerator = source.GetEnumerator())
            {
                // While there are new items in the sourceCollection (If we do have content in the source collection)...
                while (sourceAsEnumerator.MoveNext())
                {
                    // Add the item to the new set
                    currentSubset.Add(sourceAsEnumerator.Current);

                    // If we reached our maximum size, return the set.
                    if (currentSubset.Count == size)
                    {
                        // A fresh list replaces each yielded one, so callers may keep it. Example:
                        // 5 items with size 2 give lists of 2, 2 and 1. With size 0 no set ever
                        // fills, so everything comes back in one list. The body runs lazily, so a
                        // negative size throws only on first enumeration.
                        yield return currentSubset;

                        // Start constructing the next subset.
                        currentSubset = new List<T>(size);
                    }
                }

            }

            // Return the last subset in the collection
            if (currentSubset.Any()) { yield return currentSubset; }
        }

        /// <summary>
        /// Determines whether a socket is still connected or not.
        /// </summary>
        /// <param name="instance">The <see cref="Socket"/> instance to check.</param>
        /// <returns>True if connected, otherwise false.</returns>
        /// <remarks>Adopted from a stackoverflow post.</remarks>
        public static bool IsConnected(this Socket instance)
        {
            // Poll waits at most one microsecond. Only SocketException is caught, and it is
            // reported as not connected. Other exceptions propagate.
            try { return !(instance.Poll(1, SelectMode.SelectRead) && (instance.Available == 0)); }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// Determines whether the specified sequence is null or an empty collection.
        /// </summary>
        /// <typeparam name="T">The type of elements in the collection.</typeparam>
        /// <param name="instance">The instance to check.</param>
        /// <returns><see langword="true"/> if the parameter is null or an empty collection; otherwise, <see langword="false"/>.</returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> instance) { return instance == null || instance.Count() == 0; }

        /// <summary>
        /// Determines whether the instance is <see langword="null"/> or its number of elements is smaller than the minimum required length.
        /// </summary>
        /// <typeparam name="T">The type of elements in the collection.</typeparam>
        /// <param name="instance">The <see cref="IEnumerable{T}"/> instance to check.</param>
        /// <param name="minimumLength">The minimum number of elements needed in the <paramref name="instance"/>.</param>
        /// <returns><see langword="true"/> if the parameter is null or an empty collection or has fewer elements than the minimum required length,
        /// otherwise <see langword="false"/>.</returns>
        public static bool IsNullOrShorterThan<T>(this IEnumerable<T> instance, int minimumLength)
        { return instance == null || instance.Count() < minimumLength; }

        /// <summary>
        /// Enhanced (correct) MIME type names that are not part of the <see cref="System.Net.Mime.MediaTypeNames"/> class.
        /// </summary>
        /// <param name="instance">The instance string. Will only be fixed if it equals "application/json".</param>
        /// <returns>The input string or specific MIME string.</returns>
        public static string MimeTypeJsonCharsetUtf8(this string instance) { return instance == "application/json" ? "application/json; charset=utf-8" : instance; }

        /// <summary>
        /// Reads all the bytes from a stream.
        /// </summary>
        /// <param name="instance">The stream to read the bytes from.</param>
        /// <param name="handleNullStream">If to handle that the instance is null.</param>
        /// <returns>The read bytes or an empty bytes set if we had to handle that the instance is null (<paramref name="handleNullStream"/> == <see langword="true"/>).</returns>
        public static byte[] ReadAllBytes(this Stream instance, bool handleNullStream)
        {
            // A null stream without handleNullStream is not caught and throws at the first Read.
            // The empty result for a null stream cannot be told apart from an empty stream.
            if (instance == null && handleNullStream) { return new byte[] { }; }
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream memoryStream = new MemoryStream())
            {
                int bytesRead;
                // Reads from the current position in 16 KiB chunks until Read returns 0. The
                // stream is neither rewound nor disposed.
                while ((bytesRead = instance.Read(buffer, 0, buffer.Length)) > 0) { memoryStream.Write(buffer, 0, bytesRead); }
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Reads all the bytes from a stream.
        /// </summary>
        /// <param name="instance">The stream to read the bytes from.</param>
        /// <returns>The read bytes.</returns>
        public static byte[] ReadAllBytes(this Stream instance) { return instance.ReadAllBytes(false); }

        /// <summary>
        /// Removes the first IP segment delimited by a <see cref="String"/> in a tag and return the rest of it.
        /// </summary>
        /// <param name="instance">The <see cref="String"/> containing the IP and tag, delimited using '|'.</param>
        /// <returns>The tag and – if the tag is not a B-CON event tag or information tag – appended by any data contained in the tag (addressing contained controls).</returns>
        public static string RemoveIp(this string instance)
        {
            // Tags starting with "B-CON" carry no leading host segment and pass through whole.
            // Other tags lose everything up to the first '|', so "host|Tag|x" becomes "Tag|x".
            if (!instance.StartsWith("B-CON")) { instance = instance.RemoveFirstSegment('|'); }
            return instance;
        }

        /// <summary>
        /// Removes the first segment of the <see cref="String"/> instance that is delimited by a <see cref="Char"/> separator.
        /// </summary>
        /// <param name="instance">The <see cref="String"/> instance with multiple delimited segments. If no delimiters are included, the instance is returned.</param>
        /// <param name="separator">The separator that delimits segments.</param>
        /// <returns>The <paramref name="instance"/> instance without the first segment.</returns>
        public static string RemoveFirstSegment(this string instance, char separator)
        {
            int firstSeparatorIndex = instance.IndexOf(separator);
            // "a|b|c" gives "b|c", and a leading separator leaves the rest: "|b" gives "b".
            return (firstSeparatorIndex == -1) ? instance : instance.Substring(firstSeparatorIndex + 1);
        }

        /// <summary>
        /// Removes the last segment of the <see cref="String"/> instance that is delimited by a <see cref="Char"/> separator.
        /// </summary>
        /// <param name="instance">The <see cref="String"/> instance with multiple delimited segments. If no delimiters are included, the instance is returned.</param>
        /// <param name="separator">The separator that delimits segments.</param>
        /// <returns>The <paramref name="instance"/> instance without the last segment.</returns>
        public static string RemoveLastSegment(this string instance, char separator)
        {
            int lastSeparatorIndex = instance.LastIndexOf(separator);
            // "a|b|c" gives "a|b". A trailing separator removes only itself: "a|" gives "a".
            return (lastSeparatorIndex == -1) ? instance : instance.Substring(0, lastSeparatorIndex);
        }

        /// <summary>
        /// Gets the last segment of the <see cref="String"/> instance that is delimited by a <see cref="Char"/> separator or the full instance if the separator is missing.
        /// </summary>
        /// <param name="instance">The <see cref="String"/> instance with multiple delimited segments. If no delimiters are included, the instance is returned.</param>
        /// <param name="separator">The separator that delimits segments.</param>
        /// <returns>The last segment of the <paramref name="instance"/> instance.</returns>
        public static string GetLastSegment(this string instance, char separator)
        {
            int lastSeparatorIndex = instance.LastIndexOf(separator);
            // "a|b|c" gives "c". A trailing separator gives an empty string.
            return (lastSeparatorIndex == -1) ? instance : instance.Substring(lastSeparatorIndex + 1);
        }

        /// <summary>
        /// Orders a string array using <see cref="Enumerable.OrderBy{TSource,TKey}"/>.
        /// </summary>
        /// <param name="instance">The <see cref="String"/> collection.</param>
        /// <returns>The ordered string array.</returns>
        public static string[] Sort(this string[] instance) { return instance.OrderBy(s => s).ToArray(); }

        /// <summary>
        /// Splits a <see cref="String"/> delimited by a <see cref="String"/> separator into an array.
        /// </summary>
        /// <param name="instance">The <see cref="String"/> instance to split.</param>
        /// <param name="delimiter">The delimiter to split the instance by.</param>
        /// <returns>A <see cref="String"/> array.</returns>
        public static string[] Split(this string instance, string delimiter)
        { return instance.Split(new string[] { delimiter }, StringSplitOptions.RemoveEmptyEntries); }

        /// <summary>
        /// Splits a <see cref="String"/> delimited by a <see cref="Char"/> separator into an array.
        /// </summary>
        /// <param name="instance">The <see cref="String"/> instance to split.</param>
        /// <param name="delimiter">The delimiter to split the instance by.</param>
        /// <returns>A <see cref="String"/> array.</returns>
        public static string[] ToArray(this string instance, char delimiter)
        { return instance.Split(new char[] { delimiter }, StringSplitOptions.RemoveEmptyEntries); }

        /// <summary>
        /// Returns a <see cref="String"/> that is ISO 8601 representation of the instance.
        /// </summary>
        /// <param name="instance">The <see cref="DateTime"/> instance to convert.</param>
        /// <returns>The ISO 8601 <see cref="String"/> of the instance.</returns>
        public static string ToIso8601String(this DateTime instance)
        {
            // ToUniversalTime treats an Unspecified kind as local. The output keeps whole seconds
            // only and drops fractions.
            return (instance.Kind == DateTimeKind.Utc ? instance : instance.ToUniversalTime()).ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        /// <summary>
        /// Converts a C# multidimensional array into its jagged counterpart.
        /// </summary>
        /// <typeparam name="T">The type of objects in the arrays.</typeparam>
        /// <param name="instance">The multidimensional array to convert.</param>
        /// <returns>The jagged counterpart to the multidimensional <paramref name="instance"/>.</returns>
        /// <seealso href="http://stackoverflow.com/questions/2343900/c-sharp-multidimensional-array-to-jagged-array"/>
        public static T[][] ToJaggedArray<T>(this T[,] instance)
        {
            // Dimension 0 becomes the outer array, so a [2,3] array yields 2 rows of 3.
            int xLength = instance.GetLength(0);
            int yLength = instance.GetLength(1);
            T[][] jaggedArray = new T[xLength][];
            for (int x = 0; x < xLength; x++)
            {
                jaggedArray[x] = new T[yLength];
                for (int y = 0; y < yLength; y++) { jaggedArray[x][y] = instance[x, y]; }
            }

            return jaggedArray;
        }

        /// <summary>
        /// Converts a C# jagged array into its multidimensional counterpart.
        /// </summary>
        /// <typeparam name="T">The type of objects in the arrays.</typeparam>
        /// <param name="instance">The jagged array to convert.</param>
        /// <returns>The multidimensional counterpart to the jagged <paramref name="instance"/>.</returns>
        /// <seealso href="http://stackoverflow.com/questions/2343900/c-sharp-multidimensional-array-to-jagged-array"/>
        public static T[,] ToMultiArray<T>(this T[][] instance)
        {
            int xLength = instance.Length;
            // The widest row sets the column count. An empty outer array makes Max throw, and a
            // null row throws.
            int yLength = instance.Select(arr => arr.Length).Max();
            T[,] multiArray = new T[xLength, yLength];
            for (int x = 0; x < xLength; x++)
            {
                // Rows shorter than the widest keep default(T) in their remaining cells.
                int innerYLength = instance[x].Length;
                for (int y = 0; y < innerYLength; y++) { multiArray[x, y] = instance[x][y]; }
            }
            return multiArray;
        }

        /// <summary>
        /// Converts a <see cref="JArray">Json array</see> to its .NET <see cref="List{T}">list</see> counterpart.
        /// </summary>
        /// <param name="instance">The Json array to convert.</param>
        /// <returns>The .NET <see cref="List{T}">list</see> counterpart to the <paramref name="instance">Json array</paramref>.</returns>
        public static List<object> ToList(this JArray instance)
        {
            List<object> netList = new List<object>(instance.Count);
            foreach (JToken jItem in instance)
            {
                object value = null;
                switch (jItem.Type)
                {
                    case JTokenType.Boolean:
                        value = jItem.Value<bool>();
                        break;
                    case JTokenType.Date:
                        value = jItem.Value<DateTime>();
                        break;
                    // Integers become double as well, so 3 comes back as 3.0 and values beyond
                    // 2^53 lose precision.
                    case JTokenType.Integer:
                    case JTokenType.Float:
                        value = jItem.Value<double>();
                        break;
                    case JTokenType.String:
                        value = jItem.Value<string>();
                        break;
                    default:
                        value = jItem.Value<object>();
                        break;
                }
                netList.Add(value);
            }
            return netList;
        }

        /// <summary>
        /// Determines common token type of the <paramref name="instance">JSON array</paramref>.
        /// </summary>
        /// <param name="instance">The JSON array instance.</param>
        /// <returns>If the first element cannot be assessed, or there is no first element, it returns <see cref="JTokenType.Undefined"/>;
        /// otherwise, the JTokenType of the first element.</returns>
        public static JTokenType TokenType(this JArray instance)
        {
            if (instance == null || instance.Count == 0) { return JTokenType.Undefined; }
            // Only the first element is inspected, so a mixed array reports the first element's
            // type.
            return instance[0].Type;
        }

        /// <summary>
        /// Converts a <see cref="JArray">Json array</see> to a <see cref="String"/> array.
        /// </summary>
        /// <param name="instance">The Json array to convert.</param>
        /// <returns>The <see cref="String"/> array <paramref name="instance">Json array</paramref>.</returns>
        public static string[] ToStringArray(this JArray instance)
        {
            string[] stringArray = new string[instance.Count];
            for (int i = 0; i < stringArray.Length; i++) { stringArray[i] = instance[i].Value<string>(); }
            return stringArray;
        }

        /// <summary>
        /// Converts a <see cref="JArray">Json array</see> to a <see cref="Int32"/> array.
        /// </summary>
        /// <param name="instance">The Json array to convert.</param>
        /// <returns>The <see cref="Int32"/> array <paramref name="instance">Json array</paramref>.</returns>
        public static int[] ToIntArray(this JArray instance)
        {
            int[] intArray = new int[instance.Count];
            for (int i = 0; i < intArray.Length; i++) { intArray[i] = instance[i].Value<int>(); }
            return intArray;
        }

        /// <summary>
        /// Creates a new byte array that is made up of an integer defining the four byte length of subsequent TCP stream message, and the actual message.
        /// </summary>
        /// <param name="instance">The <see cref="string"/> to convert to a byte array.</param>
        /// <returns>The byte array containing the leading four byte integer.</returns>
        public static byte[] ToTCPMessageByteArray(this string instance)
        {
            // Example: "hello" gives the prefix 00 00 00 05 followed by the encoded text.
            byte[] messageBytes = Encoding.Default.GetBytes(instance);
            byte[] lenghtBytes = BitConverter.GetBytes(messageBytes.Length);
            // On little-endian architectures we need to reverse the length bytes.
            if (BitConverter.IsLittleEndian) { Array.Reverse(lenghtBytes); }
            // The text is encoded with Encoding.Default, the system ANSI code page, which the
            // receiver must decode with too.
            return CombineArrays(new byte[][] { lenghtBytes, messageBytes });
        }

        /// <summary>
        /// Retrieves the <see cref="String">value</see> for a <paramref name="key"/> among a <see cref="String"/> array of key/value pairs, 
        /// being key and <see cref="String">value</see> separated by an equal sign '=', and converts the <see cref="String">value</see> to its strongly-typed counterpart.
        /// </summary>
        /// <typeparam name="T">The type of the value related to <paramref name="key"/>.</typeparam>
        /// <param name="instance">The <see cref="String"/> array that is supposed to contain key/value pairs.</param>
        /// <param name="key">The <see cref="String"/> key of the pair to look for.</param>
        /// <param name="defaultValue">The value returned if the <paramref name="key"/> cannot be found.</param>
        /// <returns>the strongly-typed <see cref="String">value</see> of the <paramref name="key"/>/value-pair if they key could be converted and found or
        /// <paramref name="defaultValue"/> otherwise.</returns>
        public static T GetArgumentValue<T>(this string[] instance, string key, T defaultValue)
        {
            // Entries without '=' are skipped. The key match is case-sensitive and the first match
            // wins. Only the text between the first and second '=' is the value, so "a=b=c" yields
            // "b". Example: {"port=80"} with key "port" and default 0 gives 80.
            string stringValue = instance.Where(i => i.Contains('='))
                .Select(i => i.Split('='))
                .Select(s => new KeyValuePair<string, string>(s[0], s[1]))
                .Where(kvp => kvp.Key == key)
                .Select(kvp => kvp.Value)
                .FirstOrDefault();
            // Only a missing key returns defaultValue. Convert.ChangeType uses the current culture
            // and throws FormatException or InvalidCastException when the text does not fit T.
            return stringValue == null ? defaultValue : (T)Convert.ChangeType(stringValue, typeof(T));
        }
    }

}
