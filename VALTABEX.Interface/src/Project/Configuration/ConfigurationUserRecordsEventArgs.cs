using System;
using VALTABEX.Interface.Project.Configuration.User;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on ConfigurationUserRecords; the other one stays null.
	/// </summary>
	public class ConfigurationUserRecordsEventArgs : EventArgs
	{
		public readonly IConfigurationUserRecord ConfigurationUserRecord;
		public readonly IConfigurationUserRecord[] ConfigurationUserRecords;

		public ConfigurationUserRecordsEventArgs(IConfigurationUserRecord ConfigurationUserRecord)
		{
			this.ConfigurationUserRecord = ConfigurationUserRecord;
		}

		public ConfigurationUserRecordsEventArgs(IConfigurationUserRecord[] ConfigurationUserRecords)
		{
			this.ConfigurationUserRecords = ConfigurationUserRecords;
		}
	}
}
