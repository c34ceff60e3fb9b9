using System.IO;
using System.Linq;

namespace VALTABEX.Repository
{
    /// <summary>
    /// Helpers for file names built from user data.
    /// </summary>
    public static class FileUtility
    {
        /// <summary>
        /// Replaces every character a file name must not contain with "_", e.g. "a/b.csv" gives
        /// "a_b.csv".
        /// </summary>
        public static string FilenameEncode(string fileName)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            return new string(fileName.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
        }
    }
}
