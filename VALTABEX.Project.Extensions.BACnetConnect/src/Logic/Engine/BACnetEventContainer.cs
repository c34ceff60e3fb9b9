/*
 * Serializable carrier for a device's event elements plus a BACnet error flag and message. The
 * constructor starts the tag and the array empty rather than null, while the message stays null.
 */
using System;
using VALTABEX.Project.Extensions.Connectivity;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    [Serializable]
    public class BACnetEventContainer : Identity
    {
        public BACnetEventContainer()
        {
            DeviceTag = string.Empty;
            EventElements = new BACnetEventElement[0];
        }

        public String DeviceTag { get; set; }
        public BACnetEventElement[] EventElements { get; set; }
        public bool BACnetError { get; set; }
        public string BACnetErrorMessage { get; set; }
    }
}
