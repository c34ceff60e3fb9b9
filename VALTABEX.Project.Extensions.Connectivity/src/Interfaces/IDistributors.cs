using System;
using System.Collections.Generic;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;

namespace VALTABEX.Project.Extensions.Connectivity.Interfaces
{
    /// <summary>
    /// Delivers values to the given target locations.
    /// </summary>
    public interface IValueDistributor
    {
        bool DispatchValue(IEnumerable<string> targetLocations, string sourceTag, object value, DateTime timeStamp, ValueQuality quality);
        void DispatchValueAsync(IEnumerable<string> targetLocations, string sourceTag, object value, DateTime timeStamp, ValueQuality quality);
    }

    /// <summary>
    /// Delivers event data to the given target locations.
    /// </summary>
    public interface IEventDistributor
    {
        bool DispatchEvent(IEnumerable<string> targetLocations, ValueWrapper eventData, DateTime timeStamp);
        void DispatchEventAsync(IEnumerable<string> targetLocations, ValueWrapper eventData, DateTime timeStamp);
    }

    /// <summary>
    /// Delivers information to the given target locations.
    /// </summary>
    public interface IInformationDistributor
    {
        bool DispatchInformation(IEnumerable<string> targetLocations, ValueWrapper information, DateTime timeStamp);
        void DispatchInformationAsync(IEnumerable<string> targetLocations, ValueWrapper information, DateTime timeStamp);
    }
}
