/*
 * Converts between byte arrays and hexadecimal text, two characters per byte.
 */
using System;
using System.Linq.Expressions;
using System.Text;


namespace VALTABEX.Project.Extensions.Portal._999_AppCenter.ClassExtensions
{
    public static class HexHelper
    {
        public static string ToHexString(this byte[] instance)
        {
            StringBuilder hex = new StringBuilder(instance.Length * 2);
            foreach(byte b in instance)
            {
                // Output is lower-case and zero-padded: bytes 0x0A and 0xFF become "0aff".
                hex.AppendFormat("{0:x2}", b);
            }

            return hex.ToString();
        }
        public static byte[] HexStringToByteArray(this string instance)
        {
            int length = instance.Length;
            byte[] result = new byte[length / 2];
            // An odd-length input makes the last Substring call throw, and non-hex characters make
            // Convert.ToByte throw.
            for(int index = 0; index < length; index += 2)
            {
                result[index / 2] = Convert.ToByte(instance.Substring(index, 2), 16);
            }
            return result;
        }
    }
}
