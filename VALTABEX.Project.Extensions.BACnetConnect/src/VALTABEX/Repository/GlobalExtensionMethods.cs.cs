using System;
using System.Net;
using System.IO;
using System.IO.Compression;

namespace VALTABEX.Repository
{
    /// <summary>
    /// a list of additional methods appended to existing HttpListenerResponse and byte array types
    /// </summary>
    public static class GlobalExtensionMethods
    {
        /// <summary>
        /// Gets a value indicating whether the response would benefit from compression
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>
        ///   <c>true</c> if [compression recommended] [the specified instance]; otherwise, <c>false</c>.
        /// </returns>
        public static bool CompressionRecommended(this HttpListenerResponse instance)
        {
            // With no content type the payload kind is unknown, so it stays uncompressed.
            if (string.IsNullOrEmpty(instance.ContentType))
                return false;

            // Prefix matching also accepts types with parameters, such as "text/html;
            // charset=utf-8".
            return instance.ContentType.StartsWith("text/") || instance.ContentType.StartsWith("application/json") 
                || instance.ContentType.StartsWith("application/xml");
        }

        /// <summary>
        /// Compresses a sequence of bytes using the standard .NET GZip algorithm
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static byte[] Compress(this byte[] data)
        {
            using (var compressedStream = new MemoryStream())
            {
                // leaveOpen keeps the memory stream open; disposing the gzip stream writes its
                // trailer, so reading must follow this block.
                using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress, true))
                    zipStream.Write(data, 0, data.Length);

                // Rewind, since writing left the position at the end.
                compressedStream.Position = 0;
                var buffer = new byte[compressedStream.Length];
                
                compressedStream.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        /// <summary>
        /// sets the expiration time of the response;
        /// a response that is already expired is marked as not cacheable
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="expiresUtc">The expires UTC.</param>
        public static void SetExpiration(this HttpListenerResponse response, DateTime expiresUtc)
        {
            // The "r" format appends GMT without converting, so expiresUtc must already be UTC.
            response.Headers[HttpResponseHeader.Expires] = expiresUtc.ToString("r");
            if (expiresUtc < DateTime.UtcNow)
            {
                response.Headers[HttpResponseHeader.CacheControl] = "no-cache, must-revalidate";
                response.Headers[HttpResponseHeader.Pragma] = "no-cache";
            }
        }

    }
}
