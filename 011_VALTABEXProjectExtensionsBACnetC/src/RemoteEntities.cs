namespace VALTABEX.Project.Extensions.BACnetConnect
{
    /// <summary>
    /// Locations of remote clients: an address, optionally followed by ":" and the identifying
    /// part of the connection (its port), e.g. "10.0.0.5:50212".
    /// </summary>
    public static class RemoteEntities
    {
        /// <summary>
        /// The location without its identifying part, e.g. "10.0.0.5".
        /// </summary>
        public static string GetLocationWithoutID(string location)
        {
            var index = location.LastIndexOf(':');
            return index < 0 ? location : location.Substring(0, index);
        }
    }
}
