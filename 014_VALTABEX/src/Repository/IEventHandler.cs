using VALTABEX.Interface.Project.EventHandling.EventArguments.General;
using VALTABEX.Interface.Project.EventHandling.EventMetaInformation;
using VALTABEX.Interface.Project.PackageManagement;
using VALTABEX.Interface.Project.PackageManagement.AbstractGeneralMetaInformation;

namespace VALTABEX.Repository
    {

    /// <summary>
    /// Handles a listener request by writing to the output stream; the bool reports whether it was
    /// handled.
    /// </summary>
    public delegate bool ContextHandlerMethod(System.Net.HttpListenerContext context, System.IO.Stream outputStream);
    }
