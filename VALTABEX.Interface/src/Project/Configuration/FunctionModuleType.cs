/*
 * Flags for the enabled function modules; they combine, for example fmtAEM | WFControlSystem = 5.
 */
using System;

namespace VALTABEX.Interface.Project.Configuration
{
    [Flags]
    public enum FunctionModuleType : int
    {
        fmtUnknown      = 0,
        fmtAEM          = 1,
        fmtMaxiApplet   = 2,
        WFControlSystem = 4
    }
}
