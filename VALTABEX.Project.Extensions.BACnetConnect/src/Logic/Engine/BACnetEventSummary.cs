using System;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    /// <summary>
    /// Event information of a device; the event container shape unchanged.
    /// </summary>
    [Serializable]
    public class BACnetEventSummary : BACnetEventContainer
    {
        public BACnetEventSummary() { }
    }

    /// <summary>
    /// Enrolment summary of a device; the event container shape unchanged.
    /// </summary>
    [Serializable]
    public class BACnetEnrolmentSummary : BACnetEventContainer
    {
        public BACnetEnrolmentSummary() { }
    }
}
