using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VALTABEX.Project.Extensions.Connectivity.Storage
{

    /// <summary>
    /// Provides methods for file management.
    /// </summary>
    public static class FileBrowser
    {

        /// <summary>
        /// Lists all of the full file names in a directory, using a recursive helper method.
        /// </summary>
        /// <param name="fileNames">The list containing all of these file names.</param>
        /// <param name="rootDirectory">The root directory to look into.</param>
        /// <param name="searchPattern">The search pattern for matching files.</param>
        /// <param name="recursive">Whether to search for files recursively through all of the root directory's sub directories.</param>
        private static void listFilesWorker(List<string> fileNames, DirectoryInfo rootDirectory, string searchPattern, bool recursive)
        {
            // Only files directly in this directory match here. GetFiles throws
            // DirectoryNotFoundException for a missing folder and UnauthorizedAccessException for
            // an unreadable one, which aborts the whole listing.
            fileNames.AddRange(rootDirectory.GetFiles(searchPattern).Select(f => f.FullName));
            // Depth-first: a directory's own files are listed before those of its subdirectories.
            // Recursion depth equals folder nesting depth.
            if (recursive) { foreach (DirectoryInfo directory in rootDirectory.GetDirectories()) { listFilesWorker(fileNames, directory, searchPattern, recursive); } }
        }

        /// <summary>
        /// Lists all of the full file names in a directory.
        /// </summary>
        /// <param name="rootFolderPath">The root directory to look into.</param>
        /// <param name="searchPattern">The search pattern for matching files.</param>
        /// <param name="recursive">Whether to search for files recursively through all of the root directory's sub directories.</param>
        /// <returns>All of the full file names in this directory.</returns>
        public static List<string> ListFiles(string rootFolderPath, string searchPattern, bool recursive = true)
        {
            List<string> fileNames = new List<string>();
            listFilesWorker(fileNames, new DirectoryInfo(rootFolderPath), searchPattern, recursive);
            return fileNames;
        }

    }

}
