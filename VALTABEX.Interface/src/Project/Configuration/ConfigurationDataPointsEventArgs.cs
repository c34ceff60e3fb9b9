using System;
using VALTABEX.Interface.Project.Configuration.Data;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on ConfigurationDataPoints; the other one stays null.
	/// </summary>
	public class ConfigurationDataPointsEventArgs : EventArgs
	{
		public readonly IConfigurationDataPoint ConfigurationDataPoint;
		public readonly IConfigurationDataPoint[] ConfigurationDataPoints;

		public ConfigurationDataPointsEventArgs(IConfigurationDataPoint ConfigurationDataPoint)
		{
			this.ConfigurationDataPoint = ConfigurationDataPoint;
		}

		public ConfigurationDataPointsEventArgs(IConfigurationDataPoint[] ConfigurationDataPoints)
		{
			this.ConfigurationDataPoints = ConfigurationDataPoints;
		}
	}
}
