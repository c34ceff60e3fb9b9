using System;
using System.Linq;
using System.IO;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Web
{
    /// <summary>
    /// implementation for a download ticket that retrieves its data out of a stream
    /// </summary>
    internal class StreamDownloadTicket : AbstractDownloadTicket
    {
        #region Members

        /// <summary>
        /// the stream to read the data from
        /// </summary>
        private Stream _Stream;

        #endregion Members

        #region Constructor

        /// <summary>
        /// constructor setting the filename separately
        /// </summary>
        /// <param name="stream">stream holding the data</param>
        /// <param name="downloadFileName">Download filename</param>
        public StreamDownloadTicket(Stream stream, string downloadFileName)
            : base(downloadFileName)
        {
            _Stream = stream;
        }

        /// <summary>
        /// constructor setting filename and mime type
        /// </summary>
        /// <param name="stream">stream holding the data</param>
        /// <param name="downloadFileName">Download filename</param>
        /// <param name="mimeType">Mime-Type to utilize</param>
        public StreamDownloadTicket(Stream stream, string downloadFileName, string mimeType)
            : base(mimeType, downloadFileName)
        {
            _Stream = stream;
        }

        /// <summary>
        /// constructor setting filename, mime type and the download enforcement
        /// </summary>
        /// <param name="stream">stream holding the data</param>
        /// <param name="downloadFileName">Download filename</param>
        /// <param name="mimeType">Mime-Type to utilize</param>
        /// <param name="forceDownload">indicator whether to force a download</param>
        public StreamDownloadTicket(Stream stream, string downloadFileName, string mimeType, bool forceDownload)
            : base(mimeType, downloadFileName, forceDownload)
        {
            _Stream = stream;
        }

        #endregion Constructor

        #region AbstractDownloadTicket

        /// <summary>
        /// Retrieve the data from the stream
        /// </summary>
        public override byte[] GetData()
        {
            // The reader is not disposed here, because disposing it would close the stream before
            // Cleanup.
            BinaryReader reader = new BinaryReader(_Stream);
            // The stream must support Length. ReadBytes starts at the current position and stops
            // at end of stream, so a stream not at position 0 yields fewer bytes than Length.
            long length = _Stream.Length;
            byte[] returnValue = reader.ReadBytes((int)length);
            return returnValue;
        }

        /// <summary>
        /// Gets the stream's length as the length of the data
        /// </summary>
        protected override long GetDataSize()
        {
            // Throws for streams that cannot report a length.
            return _Stream.Length;
        }

        /// <summary>
        /// Closes and releases the stream
        /// </summary>
        public override void Cleanup()
        {
            // Base cleanup runs first, then the stream is released.
            base.Cleanup();
            _Stream.Close();
            _Stream.Dispose();
            // After this the ticket cannot serve data again. A later GetData, GetDataSize or
            // Cleanup call hits a null stream.
            _Stream = null;
        }

        #endregion AbstractDownloadTicket
    }
}
