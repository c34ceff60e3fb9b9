/*
 * Base for a one-off download held in a session. Each instance gets a fresh GUID string as its ID,
 * a file name, an optional MIME type and a flag that forces a save dialog. Subclasses supply the
 * bytes through GetData and the size through GetDataSize. FileSize computes the size once and
 * caches it. Cleanup is an overridable hook that DiscardDownload calls.
 */
using System;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Web
{
  /// <summary>
  /// Base class for a single download offered to a session.
  /// </summary>
  public abstract class AbstractDownloadTicket
  {
    /// <summary>
    /// long.MinValue marks the size as not yet computed.
    /// </summary>
    private long _FileSize = long.MinValue;

    private AbstractDownloadTicket()
    {
      ID = Guid.NewGuid().ToString();
      MimeType = "";
    }

    public AbstractDownloadTicket(string downloadFileName)
      : this()
    {
      DownloadFileName = downloadFileName;
    }

    public AbstractDownloadTicket(string mimeType, string downloadFileName)
      : this(downloadFileName)
    {
      MimeType = mimeType;
    }

    public AbstractDownloadTicket(string mimeType, string downloadFileName, bool forceDownload)
      : this(mimeType, downloadFileName)
    {
      ForceDownload = forceDownload;
    }

    public abstract byte[] GetData();

    protected abstract long GetDataSize();

    public string ID { get; private set; }

    public string MimeType { get; set; }

    public string DownloadFileName { get; private set; }

    public bool ForceDownload { get; set; }

    public long FileSize
    {
      get
      {
        if (_FileSize == long.MinValue)
        {
          _FileSize = GetDataSize();
        }
        return _FileSize;
      }
    }

    public virtual void Cleanup()
    {
    }
  }
}
