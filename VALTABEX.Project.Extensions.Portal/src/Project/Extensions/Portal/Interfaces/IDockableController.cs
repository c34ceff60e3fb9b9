/*
 * Lets the portal ask a docked extension for its resource reader and a user's module
 * configurations.
 */
using VALTABEX.Project.Extensions.Portal.Configuration;
using System.Collections.Generic;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.Portal.Interfaces
    {
    public interface IDockableController
        {
        LocalResourceReader GetLocalResourceReader();
        IEnumerable<AbstractModuleConfiguration> GetUserConfiguration(string userId);
        }
    }
