/*
 * Carries one value with its source tag, time stamp, quality and target locations in read-only
 * fields; the location sequence is kept as the reference passed in, not copied.
 */
using System;
using System.Collections.Generic;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
  public class ValueDispatchContainer
  {
    public readonly IEnumerable<string> TargetLocations;

    public readonly string SourceTag;

    public readonly object Value;

    public readonly DateTime TimeStamp;

    public readonly ValueQuality Quality;

    public ValueDispatchContainer(IEnumerable<string> targetLocations, string sourceTag, object value, DateTime timeStamp, ValueQuality quality)
    {
      TargetLocations = targetLocations;
      SourceTag = sourceTag;
      Value = value;
      TimeStamp = timeStamp;
      Quality = quality;
    }
  }
}
