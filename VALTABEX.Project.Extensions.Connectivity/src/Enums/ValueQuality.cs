namespace VALTABEX.Project.Extensions.Connectivity.Enums
{
    /// <summary>
    /// Quality of a dispatched value; its number is sent with each value.
    /// </summary>
    public enum ValueQuality
    {
        Good = 0,
        Bad = 1,
        NotConnected = 2,
        BadNotConnected = 3,
        OnlineNoUpdate = 4
    }
}
