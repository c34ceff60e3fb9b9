using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Project.Extensions.BACnetConnectClient
{
  /// <summary>
  /// The project's client of the BACnetConnect server; its Instance is the Controller.
  /// </summary>
  public class Extension : ExtensionBase, IBCONExtension
  {
    private Controller _Controller;

    internal static readonly string AssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    public Extension()
    {
      _ID = "092DFE5D-0C0F-4C51-AFFD-C47AAFA1C2FA";
      _Name = "VALTABEX.Project.Extensions.BACnetConnectClient";
    }

    public string Description
    {
      get { return "B-CON client of the BACnetConnect server."; }
    }

    public object Instance
    {
      get { return _Controller; }
    }

    /// <summary>
    /// The controller stays loaded when the server is not ready yet: its availability timer marks
    /// the server available once it answers.
    /// </summary>
    public bool LoadInstance(object state)
    {
      try
      {
        _Controller = new Controller(state as IBCONProject, ExtensionSettings.BuildFromConfig());
        return _Controller.Start();
      }
      catch (Exception ex)
      {
        string mesPrefix = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
        DebugEngine.CreateLogEntry(mesPrefix + ex.Message, EventLogEntryType.Error);
        return false;
      }
    }

    public bool ReleaseInstance()
    {
      if (_Controller != null)
      {
        _Controller.Stop();
        _Controller = null;
      }
      return true;
    }
  }
}
