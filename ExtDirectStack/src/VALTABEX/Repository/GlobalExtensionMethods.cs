/*
 * Helpers for HttpListenerResponse and byte arrays: a content-type test that decides whether a
 * response should be gzip-compressed, in-memory gzip compression of a byte array, and setting the
 * Expires header, with no-cache headers added for past times.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.IO;
using System.IO.Compression;

namespace VALTABEX.Repository
{
    public static class GlobalExtensionMethods
    {
        /// <summary>
        /// Gets an value indicating whether [compression recommended] for the to be written content.
        /// </summary>
        /// <value>true if [compression recommended]; otherwise, false.</value>
        public static bool CompressionRecommended(this HttpListenerResponse instance )
        {
            // A response without a ContentType is never recommended; the prefix tests also match
            // values such as "application/json; charset=utf-8".
            if (string.IsNullOrEmpty( instance.ContentType ) ) return false;
            return ( instance.ContentType.StartsWith( "text/" ) 
                || instance.ContentType.StartsWith( "application/json" )
                || instance.ContentType.StartsWith( "application/xml" )
            ); 
        }
        
        public static byte[] Compress (this byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen is true so the memory stream outlives the gzip stream, whose disposal
                // writes the remaining compressed data and footer before the length is read.
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    zip.Write(data, 0, data.Length);
                }
                // Rewinds the stream before copying the compressed bytes into an array of exactly
                // the stream's length.
                ms.Position = 0;
 
                byte[] compressed = new byte[ms.Length];
                
                ms.Read(compressed, 0, compressed.Length);
           
                return compressed;
            }
        }
        
        /// <summary>
        /// Sets the expiration.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="expiresUtc">if set to <c>true</c> [expires UTC].</param>
        public static void SetExpiration( this HttpListenerResponse response, DateTime expiresUtc )
        {
            // The "r" format gives the RFC 1123 form the Expires header uses, but it formats the
            // value as given without converting it to UTC.
            response.Headers[ HttpResponseHeader.Expires ] = expiresUtc.ToString( "r" );

            if ( expiresUtc < DateTime.UtcNow )
            {
                response.Headers[HttpResponseHeader.CacheControl] = "no-cache, must-revalidate";
                response.Headers[HttpResponseHeader.Pragma] = "no-cache";
            }
        }
    }
}
