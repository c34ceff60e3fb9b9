using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    /// <summary>
    /// The objects created in the local device, stored so that they are created again at the next
    /// start. The arrays line up index for index.
    /// </summary>
    public class InternalObjects
    {
        public InternalObjects(string[] sourceIDs, string[] objectNames, BACnetObjectType[] objectTypes, string[] descriptions, int[] units)
        {
            SourceIDs = sourceIDs;
            ObjectNames = objectNames;
            ObjectTypes = objectTypes;
            Descriptions = descriptions;
            Units = units;
        }

        public string[] SourceIDs { get; set; }

        public string[] ObjectNames { get; set; }

        public BACnetObjectType[] ObjectTypes { get; set; }

        public string[] Descriptions { get; set; }

        public int[] Units { get; set; }
    }
}
