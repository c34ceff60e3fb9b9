using System;
using System.Linq;
using System.IO;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Web
{
    /// <summary>
    /// implementation for a download ticket that retrieves its data out of the filesystem
    /// </summary>
    public class FileSystemDownloadTicket : AbstractDownloadTicket
    {
        #region Properties

        /// <summary>
        /// The absolute path of the file to retrieve from the filesystem
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// indicates whether or not to delete the file after it was downloaded
        /// </summary>
        public bool DeleteAfterDownload { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// standard constructor
        /// </summary>
        /// <param name="filePath">Full Path of the file to serve</param>
        /// <param name="deleteAfterDownload">indicator whether to delete the file after it was downloaded</param>
        /// <param name="downloadFileName">Download filename</param>
        public FileSystemDownloadTicket(string filePath, bool deleteAfterDownload, string downloadFileName)
            : base(downloadFileName)
        {
            FilePath = filePath;
            DeleteAfterDownload = deleteAfterDownload;
        }

        /// <summary>
        /// standard constructor
        /// </summary>
        /// <param name="filePath">Full Path of the file to serve</param>
        /// <param name="deleteAfterDownload">indicator whether to delete the file after it was downloaded</param>
        /// <param name="mimeType">Mime-Type to utilize</param>
        /// <param name="downloadFileName">Download filename</param>
        public FileSystemDownloadTicket(string filePath, bool deleteAfterDownload, string mimeType, string downloadFileName)
            : this(filePath, deleteAfterDownload, downloadFileName)
        {
            // Set after the chained constructor has run, so this value replaces anything the base
            // left there.
            MimeType = mimeType;
        }

        #endregion Constructors

        #region AbstractDownloadTicket

        /// <summary>
        /// Retrieve the data from the filesystem
        /// </summary>
        public override byte[] GetData()
        {
            // Any read failure leaves this null and nothing is thrown.
            byte[] returnValue = null;
            try
            {
                // The whole file is loaded into memory. The delete comes only after a successful
                // read, so a failed read leaves the file in place.
                returnValue = File.ReadAllBytes(FilePath);
                // A failed delete is swallowed by the catch below, and the bytes already read are
                // still returned.
                if (DeleteAfterDownload)
                    File.Delete(FilePath);
            }
            catch
            {}

            return returnValue;
        }

        /// <summary>
        /// Gets the File´s length as a figure for the effective length of the data
        /// </summary>
        protected override long GetDataSize()
        {
            FileInfo fi = new FileInfo(FilePath);
            // -2 marks a missing file, so it can be told apart from an existing empty file of
            // length 0.
            long size = -2;
            if (fi.Exists)
                size = fi.Length;
            return size;
        }

        /// <summary>
        /// Deletes the file in the filesystem
        /// </summary>
        public override void Cleanup()
        {
            // Deletes regardless of DeleteAfterDownload. The existence check skips a file that
            // GetData already removed.
            FileInfo fi = new FileInfo(FilePath);
            if (fi.Exists)
                File.Delete(FilePath);
        }

        #endregion AbstractDownloadTicket
    }
}
