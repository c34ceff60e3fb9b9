/*
 * Converts schedule value items into transfer objects, as used for the value table of
 * BACnetSchedulerTransferObject.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using VALTABEX.Interface.Project.Configuration.Data.BACnet;

namespace VALTABEX.Project.Extensions.Portal._60_Visualization.WebHelper
{
    static class ExtensionMethods
    {
        public static List<BACnetScheduleValueItemTransferObject> ToTransferObjectList(this IEnumerable<IBACnetScheduleValueItem> instance)
        {
            // Null input yields null, and an empty sequence yields an empty list.
            List<BACnetScheduleValueItemTransferObject> valueItemTransferObjects = null;

            if (instance != null)
            {
                // Count() enumerates the sequence to size the list and the loop enumerates it
                // again, so a lazily produced sequence is evaluated twice.
                valueItemTransferObjects = new List<BACnetScheduleValueItemTransferObject>(instance.Count());
                // ReSharper disable PossibleMultipleEnumeration
                foreach (var valueItem in instance)
                {
                    valueItemTransferObjects.Add(new BACnetScheduleValueItemTransferObject(valueItem));
                }
                // ReSharper restore PossibleMultipleEnumeration
            }

            return valueItemTransferObjects;
        }
    }
}
