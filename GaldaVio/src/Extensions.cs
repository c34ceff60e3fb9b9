/*
 * Turns a list of server configurations into a compact string and back: the list is
 * XML-serialized, compressed with GZip behind a length prefix and Base64-encoded, and the reverse
 * path undoes each step. Both public conversions swallow every error, returning an empty string or
 * an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace GaldaVio
{
    public static class Extensions
    {
        private static readonly XmlSerializer _Serializer = new XmlSerializer(typeof(List<ServerConfig>));

        /// <summary>
        /// Output layout is four bytes holding the uncompressed UTF-8 length in BitConverter's
        /// machine byte order, then the GZip data, all in Base64; "abc" gets the prefix for 3.
        /// </summary>
        private static string doCompression(string Value)
        {
            if (string.IsNullOrEmpty(Value)) return "";

            byte[] aValue = Encoding.UTF8.GetBytes(Value);

            using (MemoryStream aMemoryStream = new MemoryStream())
            {
                // leaveOpen lets the memory stream outlive the GZip stream, whose disposal writes
                // the final compressed block before the data is read back.
                using (var aGZipStream = new GZipStream(aMemoryStream, CompressionMode.Compress, true))
                {
                    aGZipStream.Write(aValue, 0, aValue.Length);
                }

                aMemoryStream.Position = 0;

                var aCompressedData = new byte[aMemoryStream.Length];
                aMemoryStream.Read(aCompressedData, 0, aCompressedData.Length);

                var aResult = new byte[aCompressedData.Length + 4];
                Buffer.BlockCopy(aCompressedData, 0, aResult, 4, aCompressedData.Length);
                Buffer.BlockCopy(BitConverter.GetBytes(aValue.Length), 0, aResult, 0, 4);
                
                return Convert.ToBase64String(aResult);    
            }
        }

        private static string doDecompression(string Value)
        {
            if (string.IsNullOrEmpty(Value)) return "";

            byte[] aValue = Convert.FromBase64String(Value);

            using (MemoryStream aMemoryStream = new MemoryStream())
            {
                // The prefix sizes the output buffer, and the returned text is decoded from that
                // whole buffer.
                int aLength = BitConverter.ToInt32(aValue, 0);
                aMemoryStream.Write(aValue, 4, aValue.Length - 4);

                var aResult = new byte[aLength];

                aMemoryStream.Position = 0;
                using (var aGZipStream = new GZipStream(aMemoryStream, CompressionMode.Decompress))
                {
                    int aRead = 0, aCount;
                    while (aRead < aResult.Length && (aCount = aGZipStream.Read(aResult, aRead, aResult.Length - aRead)) > 0) aRead += aCount;
                }

                return Encoding.UTF8.GetString(aResult);
            }
        }

        public static string ServerConfigsAsXML(List<ServerConfig> ServerConfigs)
        {
            try
            {
                string aResult;

                using (MemoryStream aStream = new MemoryStream())
                using (XmlTextWriter aWriter = new XmlTextWriter(aStream, Encoding.UTF8))
                {
                    _Serializer.Serialize(aWriter, ServerConfigs);
                    aResult = Encoding.UTF8.GetString(((MemoryStream)aWriter.BaseStream).ToArray());
                }

                aResult = doCompression(aResult);

                return aResult;
            }
            catch
            {
                // Any serialization or compression failure yields an empty string.
                return "";   
            }
        }

        public static List<ServerConfig> ServerConfigsFromXML(this string Serialization)
        {
            try
            {
                Serialization = doDecompression(Serialization);

                using (MemoryStream aStream = new MemoryStream(Encoding.UTF8.GetBytes(Serialization)))
                using (XmlTextReader aReader = new XmlTextReader(aStream))
                {
                    // A null resolver keeps the reader from loading external resources referenced
                    // by the XML.
                    aReader.XmlResolver = null;
                    return (List<ServerConfig>)_Serializer.Deserialize(aReader);
                }
            }
            catch
            {
                // Empty, malformed or non-compressed input lands here, so callers receive an empty
                // list rather than an exception.
                return new List<ServerConfig>();
            }
        }

        public static bool ArrayIsNullOrEmpty(this Array Value)
        {
            return ((Value == null) || (Value.Length == 0));
        }
    }
}
