/*
 * Configures this module: the constructor sets the inherited module name and entry point and
 * starts staticFilters as a new FilterLink, which the settable property lets callers replace.
 */
using System;
using System.Reflection;
using System.Xml.Linq;

using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Interface.Static.Filters;

namespace VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses {
	[Serializable()]
	public class ModuleConfiguration : AbstractModuleConfiguration {
		public ModuleConfiguration() : base() {
			moduleName = "VALTABEX.Project.Extensions.Portal.HistoryAnalyses";
			entryPoint = "de.norretor.historyAnalyses.Module";

			staticFilters = new FilterLink();
		}

		public AbstractFilter staticFilters { get; set; }
	}
}
