/*
 * Serializable alarm-summary type; all its fields and defaults come from BACnetEventContainer.
 */
using System;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    [Serializable]
    public class BACnetAlarmSummary : BACnetEventContainer
    {
        public BACnetAlarmSummary() { }
    }
}
