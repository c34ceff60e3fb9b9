using System;
using System.Linq;

using ExtDirectStack;
using ExtDirectStack.Attributes;

using VALTABEX.Interface.Project;

using VALTABEX.Project.Extensions.Portal.Configuration;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Logic
{
  /// <summary>
  /// This class provides all global <see cref="ExtDirectStack"/> remote method calls.
  /// </summary>
  class LocationLogic
  {
    /// <summary>
    /// Project instance for whish the controller is present.
    /// </summary>
    private IBCONProject _HostingProject;

    /// <summary>
    /// Standard constructor to initialize the presenting <see cref="IBCONProject"/>.
    /// </summary>
    /// <param name="project">Presenting <see cref="IBCONProject"/>.</param>
    public LocationLogic(IBCONProject project)
    {
      _HostingProject = project;
    }
  

    /// <summary>
    /// Returns each non-empty measurement location of the project's data points once. Data points
    /// without a measurement setting are ignored, and duplicates are compared case-sensitively:
    /// "Hall A", "Hall A", "" gives ["Hall A"].
    /// </summary>
    [ExportMethod("Location")]
    public object GetLocations()
    {
      var response = new ExtDirectResult();

      var locations = _HostingProject.Configuration.DataPoints.GetDataPoints()
                                                              .Where((x) => x.MeasurementSetting != null && !String.IsNullOrEmpty(x.MeasurementSetting.Location))
                                                              .Select((x) => x.MeasurementSetting.Location)
                                                              .Distinct()
                                                              .ToList();

      response.total = locations.Count;
      response.result = locations;
      response.success = true;

      return response;
    }
  }
}
