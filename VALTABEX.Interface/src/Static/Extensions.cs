/*
 * Assorted helpers used across the program. They truncate dates and drain streams into byte
 * arrays. They also frame payloads with a 4-byte big-endian length for TCP, and GZip-compress or
 * decompress arrays, returning null on failure. The last group splits strings at their last
 * separator and does literal string replacement with regex options.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace VALTABEX.Interface.Static
{
    public static class Extensions
	{
        /// <summary>
        /// The result has DateTimeKind.Unspecified and a zero time of day.
        /// </summary>
        public static DateTime ToStartOfMonth(this DateTime Instance)
        {
            return new DateTime(Instance.Year, Instance.Month, 1, 0, 0, 0);
        }
        /// <summary>
        /// For a 30-day month this gives day 30 at 23:59:59. With IncludeMidnight the added second
        /// rolls over to day 1 of the next month at 00:00:00. Kind is Unspecified.
        /// </summary>
        public static DateTime ToEndOfMonth(this DateTime Instance, bool IncludeMidnight)
        {
            var endDate = new DateTime(Instance.Year, Instance.Month, DateTime.DaysInMonth(Instance.Year, Instance.Month), 23, 59, 59);
            return endDate.AddSeconds(IncludeMidnight ? 1 : 0);
        }
		/// <summary>
		/// Rebuilds the value from its parts, dropping sub-millisecond ticks and optionally the
		/// milliseconds too, while keeping Kind.
		/// </summary>
		public static DateTime Untick(this DateTime Instance, bool RemoveMillisecond)
		{
			return new DateTime(Instance.Year, Instance.Month, Instance.Day, Instance.Hour, Instance.Minute, Instance.Second, RemoveMillisecond ? 0 : Instance.Millisecond , Instance.Kind);
		}
		public static DateTime Untick(this DateTime Instance)
		{
			return Instance.Untick(RemoveMillisecond: false);
		}

		/// <summary>
		/// Reads from the current position to the end in 16 KiB chunks and leaves the stream open.
		/// A null stream yields an empty array only when handleNullStream is set.
		/// </summary>
		internal static byte[] ReadAllBytes(this Stream instance, bool handleNullStream)
		{
			if ((instance == null) && handleNullStream)
			{
				return new byte[0];
			}

			const int bufferSize = 16384;
			using (var ms = new MemoryStream())
			{
				byte[] buffer = new byte[bufferSize];
				int count;
				while ((count = instance.Read(buffer, 0, buffer.Length)) > 0)
				{
					ms.Write(buffer, 0, count);
				}
				return ms.ToArray();
			}
		}
		internal static byte[] ReadAllBytes(this Stream instance)
		{
			return instance.ReadAllBytes(handleNullStream: false);
		}

		/// <summary>
		/// Concatenates the arrays in argument order into one array of their total length.
		/// </summary>
		static byte[] CombineArrays(params byte[][] arrays)
		{
			byte[] rv = new byte[arrays.Sum(array => array.Length)];
			int offset = 0;
			foreach (byte[] array in arrays)
			{
				System.Buffer.BlockCopy(array, 0, rv, offset, array.Length);
				offset += array.Length;
			}
			return rv;
		}
		/// <summary>
		/// Prefixes the data with its length as 4 big-endian bytes, reversing on little-endian
		/// hosts. A 300-byte payload gets 00 00 01 2C in front of it.
		/// </summary>
		public static byte[] ToTCPMessageByteArray(this byte[] data)
		{
			byte[] lengthField = BitConverter.GetBytes(data.Length);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(lengthField);
			}
			return CombineArrays(lengthField, data);
		}
		/// <summary>
		/// The prefix counts UTF-8 bytes, not characters: "ä" gets length 2.
		/// </summary>
		public static byte[] ToTCPMessageByteArray(this string data)
		{
			return Encoding.UTF8.GetBytes(data).ToTCPMessageByteArray();
		}

		/// <summary>
		/// For sources that aren't collections, Count() enumerates the whole sequence.
		/// </summary>
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> instance)
		{
			return instance == null || instance.Count() == 0;
		}

		// compression using GZip
		public static byte[] Compress(this byte[] data)
		{
			byte[] compressedData = null;
			try
			{
				using (MemoryStream msStream = new MemoryStream())
				{
					// leaveOpen keeps msStream usable after disposing the GZip stream, which
					// writes its trailer; that is why ToArray is called after this block.
					using (GZipStream gzStream = new GZipStream(msStream, CompressionMode.Compress, true))
					{
						gzStream.Write(data, 0, data.Length);
					}

					compressedData = msStream.ToArray();
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine("### " + DateTime.Now + ": Compress() " + ex.Message);
			}
			return compressedData;
		}
		// decompression of GZip
		public static byte[] Decompress(this byte[] data)
		{
			byte[] decompressedData = null;
			try
			{
				using (var gzStream = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
				{
					byte[] buffer = new byte[4096];
					using (var msStream = new MemoryStream())
					{
						int length = 0;
						do
						{
							length = gzStream.Read(buffer, 0, 4096);
							if (length > 0)
							{
								msStream.Write(buffer, 0, length);
							}
						}
						while (length > 0);

						decompressedData = msStream.ToArray();
					}
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine("### " + DateTime.Now + ": Decompress() " + ex.Message);
			}
			return decompressedData;
		}

		/// <summary>
		/// "a.b.c" with '.' gives "a.b"; a string without the separator comes back whole.
		/// </summary>
		public static string RemoveLastSegment(this string instance, char separator)
		{
			int index = instance.LastIndexOf(separator);
			return index == -1 ? instance : instance.Substring(0, index);
		}
		/// <summary>
		/// "a.b.c" with '.' gives "c"; a string without the separator comes back whole.
		/// </summary>
		public static string GetLastSegment(this string instance, char separator)
		{
			int index = instance.LastIndexOf(separator);
			return index == -1 ? instance : instance.Substring(index + 1);
		}
		/// <summary>
		/// oldValue is escaped and "$" in newValue is doubled, so both are treated literally.
		/// Replace("Foo foo", "foo", "$1", RegexOptions.IgnoreCase) gives "$1 $1".
		/// </summary>
		public static string Replace(this string instance, string oldValue, string newValue, RegexOptions options)
		{
			return Regex.Replace(instance, Regex.Escape(oldValue), newValue.Replace("$", "$$"), options);
		}
	}
}
