/*
 * Declares the contract a host uses to run the snapshot server: Start configures and opens it,
 * Stop closes it, and PictureRequest subscribers return image bytes plus their MIME type.
 */
namespace VALTABEX.Project.Extensions.LvWebserverReplacement
{
    #region Using


    #endregion Using

    public delegate byte[] PictureRequest(
        string pictureName, out string mimeType);

    public interface ILvWebServerReplacement
    {
        string DefaultFile { get; }

        string LocalResourcePath { get; }

        event PictureRequest OnPictureRequest;

        int Port { get; }

        bool Start(
            string resourcePath, string defaultFile, int port, string virtualPath);

        bool Stop();

        string VirtualPath { get; }

        bool IsStarted { get; }
    }
}
