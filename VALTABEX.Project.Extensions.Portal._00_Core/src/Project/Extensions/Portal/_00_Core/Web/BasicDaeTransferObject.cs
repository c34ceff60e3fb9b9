/*
 * Extends the interface-to-class mapping of the transfer object for data point settings. This lets
 * CopyToObj create concrete objects when a property path passes through a null property typed as
 * one of these interfaces. The base mapping is asked first. Only interfaces it leaves unresolved
 * fall back to the fixed list here, and any other interface still yields null.
 */
using System;

using VALTABEX.Interface.Project.Configuration.Data.Complex;
using VALTABEX.Interface.Project.Configuration.Data.Settings;
using VALTABEX.Project.Configuration.Data.Complex;
using VALTABEX.Project.Configuration.Data.Settings;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Web
{
  /// <summary>
  /// Transfer object that knows the concrete classes of data point setting interfaces.
  /// </summary>
  public class BasicDaeTransferObject : BasicTransferObject
  {
    public BasicDaeTransferObject()
    {
    }

    /// <summary>
    /// A null result lets CopyToObj go on to GetTypeByPropertyName and then to the declared
    /// property type.
    /// </summary>
    protected override Type GetClassTypeByInterfaceType(Type interfaceType)
    {
      var classType = base.GetClassTypeByInterfaceType(interfaceType);

      if (classType == null)
      {
        if (interfaceType.Equals(typeof(IHistorySetting)))
        {
          classType = typeof(HistorySetting);
        }
        else if (interfaceType.Equals(typeof(IAlarmSetting)))
        {
          classType = typeof(AlarmSetting);
        }
        else if (interfaceType.Equals(typeof(IMeasurementSetting)))
        {
          classType = typeof(MeasurementSetting);
        }
        else if (interfaceType.Equals(typeof(IAlarmCondition)))
        {
          classType = typeof(AlarmCondition);
        }
        else if (interfaceType.Equals(typeof(IAggregationRule)))
        {
          classType = typeof(AggregationRule);
        }
      }

      return classType;
    }
  }
}
