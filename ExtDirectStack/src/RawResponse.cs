/*
 * Pairs a byte payload with a MIME type string.
 */
using System;

namespace ExtDirectStack
{
    public class RawResponse
    {
        public byte[] Data { get; set; }
        public String MimeType { get; set; }
    }
}
