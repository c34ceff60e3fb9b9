/*
 * Remote methods for project-wide information and session downloads. Project name, ID and
 * description come from the hosting project. Portal modules are gathered from every docked
 * extension controller reachable through the master controller extension and filtered to active
 * entries for the logged-in operator. Download tickets live in the session's ticket store:
 * Download serves a ticket's data and then removes it, while DiscardDownload removes it and calls
 * its Cleanup without sending data. Subordinate pages are read from the SubOrdinatePages setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;

using ExtDirectStack;
using ExtDirectStack.Attributes;

using VALTABEX.Project;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using VALTABEX.Project.Configuration;
using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions;
using VALTABEX.Repository;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Logic
{
  /// <summary>
  /// This class provides all global <see cref="ExtDirectStack"/> remote method calls.
  /// </summary>
  class GlobalLogic
  {
    /// <summary>
    /// Project instance for whish the controller is present.
    /// </summary>
    private IBCONProject _HostingProject;
    private Controller _Controller;
    /// <summary>
    /// Cache for the MasterController property, null until first access.
    /// </summary>
    private IMasterController _MasterController;

    /// <summary>
    /// Standard constructor to initialize the presenting <see cref="IBCONProject"/>.
    /// </summary>
    /// <param name="project">Presenting <see cref="IBCONProject"/>.</param>
    public GlobalLogic(IBCONProject project, Controller controller)
    {
      _HostingProject = project;
      this._Controller = controller;
    }

    /// <summary>
    /// Requires an authenticated session and returns the bare ID, not wrapped in an
    /// ExtDirectResult.
    /// </summary>
    [ExportMethod("Global", NeedsAuthentication = true)]
    public object GetProjectID()
    {
      return _HostingProject.ID;
    }

    /// <summary>
    /// Callable without authentication. DebugMode is read as a number from the extension settings.
    /// </summary>
    [ExportMethod("Global", NeedsAuthentication = false)]
    public object GetProjectMetaInformations()
    {
      return new ExtDirectResult(new
      {
        ProjectName = _HostingProject.Name,
        ProjectDescription = _HostingProject.Description,
        DebugMode = ExtensionSettings.ReadNumber(Properties.Settings.Default, "DM"),
      });
    }

    /// <summary>
    /// Looks up the master controller extension by a fixed ID on first access and caches it. If the
    /// extension instance is not an IMasterController, the cache stays null and the lookup repeats
    /// on the next access.
    /// </summary>
    private IMasterController MasterController
    {
      get
      {
        if (_MasterController == null)
        {
          var ext = _HostingProject.Extensions.GetExtension("70764f5d-146f-40a8-a6da-0da045db041c"); // MasterController ID
          var masterController = ext.Instance as IMasterController;

          _MasterController = masterController;
        }
        return _MasterController;
      }
    }

    /// <summary>
    /// Collects the operator's active module configurations from every docked extension. A
    /// controller that throws is logged and skipped, so one failing extension does not empty the
    /// whole list.
    /// </summary>
    [ExportMethod("Global", NeedsAuthentication = true)]
    public object GetAvailablePortalModules(ExtDirectStack.Invoker.MetaInformation metaInformation)
    {
      var loggedInOperator = metaInformation.Session.GetOperator();
      var modules = new List<AbstractModuleConfiguration>();
      

      foreach (var dockedExt in MasterController.DockedExtensionControllers)
      {
        try
        {
          var availableModulesForUser = dockedExt.GetUserConfiguration(loggedInOperator.ID);

          if (availableModulesForUser != null)
          {
            modules.AddRange(availableModulesForUser.Where((config) => config.active));
          }
        }
        catch (Exception e)
        {
          DebugHandler.Cle(string.Format("Cant read config: {0}", e.Message), System.Diagnostics.EventLogEntryType.Error);
        }

      }
      

      // Reports success with the count and the combined list, even when the list is empty.
      return new ExtDirectResult(true, modules.Count, modules);
    }

    /// <summary>
    /// Serves the data of one session download ticket. The ticket is not removed on the redirect
    /// path, so the follow-up request for the named file can still use it.
    /// </summary>
    [ExportMethod("Global")]
    public object Download(string ticketId, string forcedMimeType, ExtDirectStack.Invoker.MetaInformation metaInformation)
    {
      var ticket = metaInformation.Session.GetDownloadTicket(ticketId);
      var response = new RawResponse();
      var fileName = ticket.DownloadFileName;

      // Separates path segments from the query. For example, /Api/Download?t=1 gives identifiers
      // [Api, Download] and queryString t=1.
      string[] urlParts = metaInformation.Context.Request.RawUrl
                                                       .Split('?');
      string[] identifiers = urlParts[0]
                              .Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

      string queryString = string.Empty;

      if (urlParts.Length > 1)
      {
        queryString = urlParts[1];
      }

      // A URL ending in a single Download segment is redirected to the same path with the encoded
      // file name appended. For example, /Api/Download?t=1 redirects to
      // /Api/Download/report.pdf?t=1, and that request, ending in the file name, delivers the
      // bytes.
      if (identifiers[identifiers.Length - 1].Equals("Download")
          && !identifiers[identifiers.Length - 2].Equals("Download"))
      {
        //Request downloads FIle via Download\FileNaMe.Ext
        var redirectTo = string.Format("/{0}/{1}?{2}",
                                      string.Join("/", identifiers),
                                      HttpUtility.UrlEncode(Path.GetFileName(fileName)),
                                      queryString);

        metaInformation.Context.Response.Redirect(redirectTo);

        return response;
      }

      try
      {
        // GetData runs inside the try, so a failing ticket produces HTTP 500 with an empty body.
        byte[] data = ticket.GetData();

        response.Data = data;
        
        //Add mimetype if given with precedence
        if (!string.IsNullOrEmpty(forcedMimeType))
        {
          response.MimeType = forcedMimeType;
        }
        else if (!string.IsNullOrEmpty(ticket.MimeType))
        {
          response.MimeType = ticket.MimeType;
        }
        else
        {
          response.MimeType = SimpleWebServer.GetMimeTypeFromResourceName(ticket.DownloadFileName);
        }

        //Some Magic to get a right extension at hart from "Information Arrival via our IFrame"
        response.MimeType = string.IsNullOrEmpty(forcedMimeType) ? SimpleWebServer.GetMimeTypeFromResourceName(fileName) : forcedMimeType;

        //Add header to force download via content-disposition
        if (ticket.ForceDownload)
        {
          // With ForceDownload, the Content-Disposition attachment header makes the browser save
          // the data under DownloadFileName instead of displaying it.
          metaInformation.Context.Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}\"", ticket.DownloadFileName));
        }

      }
      catch
      {
        metaInformation.Context.Response.StatusCode = 500;
      }

      // The ticket is removed after each data attempt, whether it succeeded or failed, so it
      // serves data once.
      metaInformation.Session.GetDownloadTicketStore()
                             .Remove(ticketId);

      return response;
    }

    /// <summary>
    /// Drops a ticket without delivering it and lets it release resources through Cleanup. success
    /// is set only if the ticket was present in the store.
    /// </summary>
    [ExportMethod("Global")]
    public object DiscardDownload(string ticketId, ExtDirectStack.Invoker.MetaInformation metaInformation)
    {
      var erg = new ExtDirectResult();
      var ticketStore = metaInformation.Session.GetDownloadTicketStore();
      var abortTicket = metaInformation.Session.GetDownloadTicket(ticketId);

      if (abortTicket != null &&
          ticketStore.ContainsKey(abortTicket.ID))
      {
        ticketStore.Remove(abortTicket.ID);
        abortTicket.Cleanup();

        erg.success = true;
      }

      return erg;
    }

    /// <summary>
    /// Each SubOrdinatePages entry must have exactly two tab-separated fields; other entries are
    /// ignored. The second field is passed first to FacilityInfo, so "A\tB" becomes
    /// FacilityInfo("B", "A").
    /// </summary>
    [ExportMethod("Global", NeedsAuthentication = false)]
    public object GetSubOrdinatePages()
    {
      var response = new ExtDirectResult();
      var results = new List<Web.FacilityInfo>();
      var pagesSetting = ExtensionSettings.ReadStringArray(global::VALTABEX.Project.Extensions.Portal._00_Core.Properties.Settings.Default, "SubOrdinatePages");

      foreach (var pageToDesc in pagesSetting)
      {
        var parts = pageToDesc.Split('\t');

        if (parts.Length == 2)
        {
          results.Add(new Web.FacilityInfo(parts[1], parts[0]));
        }
      }

      response.total = results.Count;
      response.result = results;
      response.success = true;

      return response;
    }
  }
}
