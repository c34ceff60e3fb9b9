using System;
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine;
using VALTABEX.Project.Extensions.Connectivity;
using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Carrier
{
    /// <summary>
    /// A property's value as text, with its identifier, name and time stamp at the moment it was
    /// taken.
    /// </summary>
    [Serializable]
    public class BACnetPropertyValue : Identity
    {
        public BACnetPropertyValue(SimpleBACnetProperty property)
        {
            PropertyIdentifier = property.PropertyIdentifier;
            Name = property.Name;
            TimeStamp = property.TimeStamp;
            Value = property.Value != null ? property.Value.ToString() : string.Empty;
        }

        public BACnetPropertyIdentifier PropertyIdentifier { get; set; }

        public string Name { get; set; }

        public DateTime TimeStamp { get; set; }

        public string Value { get; set; }
    }
}
