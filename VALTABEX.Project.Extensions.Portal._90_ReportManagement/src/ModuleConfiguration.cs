using System;
using VALTABEX.Interface.Static.Filters;
using VALTABEX.Project.Extensions.Portal.Configuration;
using System.Xml.Serialization;

namespace VALTABEX.Project.Extensions.Portal._90_ReportManagement
{

	/// <summary>
	/// Represents the configuration of	the module ReportManagement
	/// </summary>
	[Serializable]
	public class ModuleConfiguration : AbstractModuleConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ModuleConfiguration"/> class.
		/// </summary>
		public ModuleConfiguration()
		{
			this.moduleName = "VALTABEX.Project.Extensions.Portal.ReportManagement";
			this.entryPoint = "de.norretor.reportManagement.Module";
			// A new configuration starts with a fresh FilterLink instead of null, so staticFilters
			// is set even before any filter has been assigned.
			this.staticFilters = new FilterLink();
		}


		public AbstractFilter staticFilters { get; set; }
	}
}
