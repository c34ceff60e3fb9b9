/*
 * Pairs a project data point with its assigned data points and is the value type of the JSON
 * dictionary keyed by data point ID. Json.NET uses the parameterless constructor, which leaves the
 * list non-null; the other constructor also sets the data point.
 */
using System;
using System.Collections.Generic;
using VALTABEX.Interface.Project.Configuration.Data;
using Newtonsoft.Json;
using VALTABEX.Interface.Project;

namespace VALTABEX.Project.Extensions.Portal._21_MeasurmentPointConfiguration.WebHelper
{
    [Serializable]
    public class MeasurmentPointWrapper
    {
        public MeasurmentPointWrapper()
        {
            AssignedDataPoints = new List<AssignedDataPoint>();
        }

        public MeasurmentPointWrapper(IConfigurationDataPoint datapoint) : this()
        {
            Datapoint = datapoint;
        }

        public IConfigurationDataPoint Datapoint { get; set; }
        public List<AssignedDataPoint> AssignedDataPoints { get; set; }        
    }    
}
