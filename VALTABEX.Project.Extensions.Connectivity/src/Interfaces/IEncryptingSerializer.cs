namespace VALTABEX.Project.Extensions.Connectivity.Interfaces
{
    /// <summary>
    /// A serializer whose messages are encrypted with a key; a null or empty key switches
    /// encryption off.
    /// </summary>
    public interface IEncryptingSerializer
    {
        void ApplyEncryption(string key);
    }
}
