namespace VALTABEX.Project.Extensions.BACnetConnectClient
{
  /// <summary>
  /// A value waiting in the write queue for its BACnet property, with the client location it was
  /// queued under.
  /// </summary>
  public class QueuedWrite
  {
    public QueuedWrite(string clientLocation, string propertyTag, object value)
    {
      ClientLocation = clientLocation;
      PropertyTag = propertyTag;
      Value = value;
    }

    public string ClientLocation { get; private set; }
    public string PropertyTag { get; private set; }
    public object Value { get; private set; }
  }
}
