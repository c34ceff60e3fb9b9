/*
 * Carries one ValueWrapper with its target locations and time stamp; the fields are read-only, and
 * the location sequence is kept as the reference passed in.
 */
using VALTABEX.Project.Extensions.BACnetConnect.Webserver.Carrier;

using System;
using System.Collections.Generic;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
  public class InformationDispatchContainer
  {
    public readonly IEnumerable<string> TargetLocations;

    public readonly ValueWrapper Information;

    public readonly DateTime TimeStamp;

    public InformationDispatchContainer(IEnumerable<string> targetLocations, ValueWrapper information, DateTime timeStamp)
    {
      TargetLocations = targetLocations;
      Information = information;
      TimeStamp = timeStamp;
    }
  }
}
