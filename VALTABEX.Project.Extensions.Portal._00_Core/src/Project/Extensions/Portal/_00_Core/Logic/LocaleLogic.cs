using ExtDirectStack;
using ExtDirectStack.Attributes;

using VALTABEX.Interface.Project;
using VALTABEX.Repository;

using VALTABEX.Project.Extensions.Portal.Configuration;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Logic
{
  /// <summary>
  /// This class provides all global <see cref="ExtDirectStack"/> remote method calls.
  /// </summary>
  class LocaleLogic
  {
    /// <summary>
    /// Project instance for whish the controller is present.
    /// </summary>
    private IBCONProject _HostingProject;
    private Controller _Controller;

    /// <summary>
    /// Standard constructor to initialize the presenting <see cref="IBCONProject"/>.
    /// </summary>
    /// <param name="project">Presenting <see cref="IBCONProject"/>.</param>
    public LocaleLogic(IBCONProject project, Controller controller)
    {
      // This class exports no remote methods; it only keeps the project and controller it was
      // created with.
      _HostingProject = project;
      this._Controller = controller;
    }
  }
}
