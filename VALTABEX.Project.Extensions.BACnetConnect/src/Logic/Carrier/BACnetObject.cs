using System;
using System.Collections.Generic;
using VALTABEX.Project.Extensions.Connectivity;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Carrier
{
    /// <summary>
    /// The property values of one object, as returned to clients.
    /// </summary>
    [Serializable]
    public class BACnetObject : Identity
    {
        public BACnetObject(string tag)
        {
            Tag = tag;
            PropertyValues = new List<BACnetPropertyValue>();
        }

        public string Tag { get; set; }

        public List<BACnetPropertyValue> PropertyValues { get; private set; }
    }
}
