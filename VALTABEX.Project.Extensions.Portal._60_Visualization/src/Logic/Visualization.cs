/*
 * Serves visualization pages and folder listings over ExtDirect from a directory tree whose root
 * is resolved lazily from the portal core extension. Each exported method turns a client path into
 * a path under that root by stripping one leading slash and combining it with the root. It rejects
 * paths that resolve outside the root and filters results by the operator's profile right, which
 * is looked up by the bare file name with a .vi extension. GetVisualizationPage opens a .vfs
 * container and reads its config.json; for read-only operators it disables interactive controls in
 * that JSON. Failures inside the try blocks produce a null result, not an error result.
 */
namespace VALTABEX.Project.Extensions.Portal._60_Visualization.Logic
{
    using VALTABEX.Interface.Project;
    using VALTABEX.Interface.Project.Configuration.Access;
    using VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions;
    using VALTABEX.Project.Extensions.Portal._00_Core.Helper;
    using VALTABEX.Repository;
    using ExtDirectStack;
    using ExtDirectStack.Attributes;
    using ExtDirectStack.ClassExtensions;
    using ExtDirectStack.Invoker;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using VALTABEX.Interface.Static.Filters;

    internal class Visualization
    {
        /** The host project object (e.g. Data of the application). */
        private IBCONProject _HostingProject;

        /** The extension controller instance. */
        private Controller _HostingController;

        /** Initializes a new instance of the <see cref="Visualization"/> class. */
        public Visualization(IBCONProject hostingProject, Controller controller)
        {
            // The hosting project provides the extension lookup that VfsPath depends on.
            this._HostingProject = hostingProject;
            this._HostingController = controller;
        }

        /** The path to the virtual file system. */
        private string _VfsPath;

        /** Gets the path to the virtual file system. */
        private string VfsPath
        {
            get
            {
                // The root is cached after the first non-empty value. While the core controller is
                // missing, or its root is null or empty, the lookup runs again on every access and
                // the getter returns null or empty.
                if (String.IsNullOrEmpty(this._VfsPath))
                {

                    // The core extension is found by a fixed identifier. It is loaded on demand
                    // when it has no instance yet.
                    var portalExtension = this._HostingProject.Extensions.GetExtension("9dde2201-1387-4a6b-b853-611ae0875297");
                    if (portalExtension.Instance == null)
                    {
                        portalExtension.LoadInstance(this._HostingProject);
                    }

                    // The "as" cast yields null when the instance is not the core controller, and
                    // the root then stays unset.
                    var coreController = portalExtension.Instance as _00_Core.Controller;
                    if (coreController != null)
                    {
                        this._VfsPath = coreController.VirtualFileSystemRoot;
                    }
                }
                return this._VfsPath;
            }
        }

        /**
         * Determines whether [the path is a child of a path] [the specified parent path].
         *
         * @param   parentPath                  The parent path.
         * @param   childPath                   The child path.
         *
         * @return  True if it succeeds, false if it fails.
         */
        private bool PathIsChildOfPath(string parentPath, string childPath)
        {
            // An empty parent falls back to the process's current directory. GetFullPath resolves
            // "." and ".." segments, and trimming trailing separators makes C:\vfs\ and C:\vfs
            // compare equal.
            var parentDirInfo = Path.GetFullPath(String.IsNullOrEmpty(parentPath) ? "." : parentPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var childDirInfo = Path.GetFullPath(childPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The child must equal the parent or start with the parent plus a separator. With
            // parent C:\vfs, C:\vfs\a passes while C:\vfs2\a fails. Case is ignored.
            return childDirInfo.Equals(parentDirInfo, StringComparison.OrdinalIgnoreCase) ||
                childDirInfo.StartsWith(parentDirInfo + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }


        /**
         * Determines whether [the path is child of the VFS directory] [the specified path].
         *
         * @param   path    Full pathname of the file.
         *
         * @return  True if it succeeds, false if it fails.
         */
        private bool PathIsInVfsDirectory(string path)
        {
            // When VfsPath is unresolved, containment is checked against the current directory
            // instead.
            return this.PathIsChildOfPath(this.VfsPath, path);
        }
        
        /**
         * Checks a vi access.
         *
         * @param   op      The operator.
         * @param   vfsPath Full pathname of the vfs file.
         *
         * @return  True if it succeeds, false if it fails.
         */
        private bool CheckViAccess(IOperator op, string vfsPath)
        {
            var accessRight = this.GetViAccessRightInfo(op, vfsPath);
            // FullAccess and ReadOnly both allow viewing. Any other value, including the NoAccess
            // default for an operator without a profile, denies it.
            return (accessRight == VALTABEXProfile.AccessRight.FullAccess || 
                accessRight == VALTABEXProfile.AccessRight.ReadOnly);
        }

        /**
         * Gets vi access right information.
         *
         * @param   op      The operator.
         * @param   vfsPath Full pathname of the vfs file.
         *
         * @return  The vi access right information.
         */
        private VALTABEXProfile.AccessRight GetViAccessRightInfo(IOperator op, string vfsPath)
        {
            // Starts at NoAccess, so an operator without a profile is refused.
            var accessRight = VALTABEXProfile.AccessRight.NoAccess;
            var profile = op.GetVALTABEXProfile();
            if (profile != null)
            {
                // The folder is ignored: "site/floor1.vfs" is looked up as "floor1.vi". Files with
                // the same name in different folders therefore share one right.
                var viFileName = Path.GetFileName(Path.ChangeExtension(vfsPath, "vi"));
                accessRight = profile.GetViAccessRight(viFileName);
            }
            return accessRight;
        }

        /**
         * Handles the access right modifications described by configuration and accessRight.
         *
         * @param [in,out]  configuration   The configuration.
         * @param   accessRight             The access right.
         */
        private void HandleAccessRightModifications(ref string configuration, VALTABEXProfile.AccessRight accessRight)
        {
            // Only ReadOnly changes the JSON; every other right leaves the string as it is.
            if (accessRight == VALTABEXProfile.AccessRight.ReadOnly)
            {
                {
                    // Parse throws on empty or invalid JSON, including the empty string produced
                    // when config.json is absent. GetVisualizationPage catches that exception and
                    // returns null.
                    var jsonVi = JObject.Parse(configuration);
                    var xtypesToDisable = new List<string>
                    {
                        "vcbacnetweeklyschedulerbutton",
                        "vcbtnswitchdlg",
                        "vcfourstatebacnetweeklyschedulerbutton",
                        "vcfourstateoneshotoperationbutton",
                        "vcfourstateopbutton",
                        "vccombobox"
                    };

                    // Only top-level entries of "items" are examined; nested children are not. If
                    // the key is absent, jsonVi["items"] is null and Where throws.
                    var itemsToBeDisabled = jsonVi["items"].Where(x => xtypesToDisable.Contains(x.Value<string>("xtype")));

                    foreach (var itemToBeDisabled in itemsToBeDisabled)
                    {
                        var item = itemToBeDisabled as JObject;
                        if (item != null)
                        {
                            // Each matched control is flagged with accessDenied, and its binding
                            // is cleared so the returned JSON holds no records or datapoint for
                            // it.
                            item["accessDenied"] = true;
                            switch (item.Value<string>("xtype"))
                            {
                                // Scheduler-type buttons get an empty records array. The operation
                                // buttons have their operatingDataPoint blanked, and the combo box
                                // has its selectionDatapoint blanked.
                                case "vcbacnetweeklyschedulerbutton":
                                case "vcbtnswitchdlg":
                                case "vcfourstatebacnetweeklyschedulerbutton":
                                    item["records"] = new JArray();
                                    break;
                                case "vcfourstateoneshotoperationbutton":
                                    item["operatingDataPoint"] = "";
                                    break;
                                case "vcfourstateopbutton":
                                    item["operatingDataPoint"] = "";
                                    break;
                                case "vccombobox":
                                    item["selectionDatapoint"] = "";
                                    break;
                            }
                        }
                    }
                    // The result is written back through the ref parameter. JObject.ToString
                    // re-serializes with indentation, so the formatting can differ from the stored
                    // file.
                    configuration = jsonVi.ToString();

                }
            }
        }

        /**
         * Gets the visualization page.
         *
         * @param   vfsFilePath                     Full pathname of the virtual file system file.
         * @param   meta  Information describing the metum.
         *
         * @return  The visualization page.
         */
        [ExportMethod("Visualization")]
        public object GetVisualizationPage(string vfsFilePath, MetaInformation meta)
        {
            // Stays null unless every check passes, so the caller then gets null rather than a
            // failure result.
            ExtDirectResult visuResult = null;
            
            // Only one leading slash is removed. A rooted second argument would make Path.Combine
            // discard VfsPath.
            vfsFilePath = vfsFilePath.StartsWith("/") ? vfsFilePath.Substring(1) : vfsFilePath;
            var visuFilePath = Path.Combine(this.VfsPath, vfsFilePath);

            try
            {
                // Reading the operator and every file access happen inside the try, and any
                // exception is swallowed.
                var op = meta.Session.GetOperator();
                // The file must exist, lie inside the root, and be viewable by the operator. The
                // right is looked up from the client path, of which only the file name counts.
                if (File.Exists(visuFilePath) && this.PathIsInVfsDirectory(visuFilePath)
                    && this.CheckViAccess(op, vfsFilePath))
                {
                    // The page definition is the config.json entry inside the .vfs container. A
                    // container without that entry yields empty content.
                    var configPathInsideContainer = "/config.json";
                    var vfs = VirtualFileSystem.CreateFromContainer(visuFilePath);
                    var configContent = vfs.Contains(configPathInsideContainer) ? vfs.Get(configPathInsideContainer).Content : new byte[] {};
                    var configString = Encoding.UTF8.GetString(configContent);
                    // The right is read a second time here to decide whether the read-only
                    // stripping applies.
                    this.HandleAccessRightModifications(ref configString, this.GetViAccessRightInfo(op, vfsFilePath));
                    
                    // If the MIME type for the config name contains "text" or "json", the decoded
                    // and possibly modified string is returned. Otherwise the raw bytes are
                    // returned, without the read-only changes.
                    var mimeType = SimpleWebServer.GetMimeTypeFromResourceName(configPathInsideContainer);
                    bool mimeTypeIsText = mimeType.Contains("text") || mimeType.Contains("json");
                    visuResult = new ExtDirectStack.ExtDirectResult();
                    visuResult.result = mimeTypeIsText ? configString : (object)configContent;
                    visuResult.success = true;
                    return visuResult;
                }
            }
            catch
            {
            }
            return visuResult;
        }

        /**
         * Gets the recursive pages list.
         *
         * @param   filters             The filters.
         * @param   baseNode            The base node.
         * @param   metaInformations    Information describing the metum informations.
         *
         * @return  The recursive pages list.
         */
        [ExportMethod("Visualization")]
        public object GetRecursivePagesList(FilterLink filters, string baseNode, MetaInformation metaInformations)
        {
            var rpcResult = new ExtDirectResult();

            var visuFileList = new List<string>();
            // If the operator has no profile, the result is a successful, empty list.
            var profile = metaInformations.Session.GetOperator().GetVALTABEXProfile();
            var op = metaInformations.Session.GetOperator();
            if (profile != null)
            {
                if (baseNode.StartsWith("/"))
                {
                    baseNode = baseNode.Substring(1);
                }
                // Client paths use forward slashes and are converted to backslashes before being
                // combined with the root.
                baseNode = baseNode.Replace('/', '\\');
               
                var vfsPath = Path.Combine(this.VfsPath, baseNode);
                // Base nodes that resolve outside the root, such as "../other", produce an empty
                // list.
                if (this.PathIsInVfsDirectory(vfsPath))
                {
                    // Searches every subfolder. This method has no catch, so an exception for a
                    // missing folder reaches the caller.
                    var containerFiles = Directory.GetFiles(vfsPath, "*.vfs", SearchOption.AllDirectories);
                    var filtered = containerFiles.FilterBy(filters);

                    // A file is kept only if the operator may view it, judged by its file name as
                    // in GetViAccessRightInfo.
                    foreach (string singleFilePath in filtered.Where(singleFilePath => CheckViAccess(op, singleFilePath)))
                    {
                        // Removes the root prefix and switches to forward slashes: with root
                        // C:\vfs, C:\vfs\a\b.vfs becomes /a/b.vfs.
                        visuFileList.Add(singleFilePath.Substring(VfsPath.Length).Replace("\\", "/"));
                    }
                }
            }
            
            rpcResult.result = visuFileList;
            // The total counts only the files that passed the filters and the access check.
            rpcResult.total = visuFileList.Count;
            rpcResult.success = true;
            return rpcResult;
        }

        /**
         * Browse visualization sites.
         *
         * @param   filters             The filters.
         * @param   sorters             The sorters.
         * @param   baseNode            The base node.
         * @param   metaInformations    Information describing the metum informations.
         *
         * @return  The result object.
         */
        [ExportMethod("Visualization")]
        public object BrowseVisualizationSites(FilterLink filters, List<Sorter> sorters, string baseNode,
            MetaInformation metaInformations)
        {
            if (baseNode.StartsWith("/"))
            {
                baseNode = baseNode.Substring(1);
            }

            // The same normalization as GetRecursivePagesList: one leading slash is stripped and
            // forward slashes become backslashes.
            baseNode = baseNode.Replace('/', '\\');
            var path = Path.Combine(VfsPath, baseNode);
            
            try
            {
                var visuElements = new List<object>();
                var subDirList = new List<DirectoryInfo>();
                var visuFileList = new List<FileInfo>();
                // GetAttributes throws for a missing path, and the catch turns that into null. A
                // path naming a file fails the directory test below and also returns null.
                var attr = File.GetAttributes(path);

                if (attr.HasFlag(FileAttributes.Directory) && this.PathIsInVfsDirectory(path))
                {
                    var dirInfo = new DirectoryInfo(path);
                    // Lists one level only. When the client sends no sorters, entries are sorted
                    // ascending by Name.
                    subDirList.AddRange(dirInfo.GetDirectories().FilterBy(filters).OrderBy(sorters.DefaultIfEmpty
                        (new Sorter("Name", Sorter.DIRECTION.ASC))));
                    // Only files whose extension is .vfs, in any case, are considered.
                    visuFileList.AddRange(dirInfo.GetFiles().Where(file => file.Extension.Equals(".vfs", StringComparison.InvariantCultureIgnoreCase))
                        .FilterBy(filters).OrderBy(sorters.DefaultIfEmpty(new Sorter("Name", Sorter.DIRECTION.ASC))));

                    var profile = metaInformations.Session.GetOperator().GetVALTABEXProfile();
                    // With no profile, or with VisuPagesActive off, the result is a success with
                    // zero entries.
                    if (profile != null && profile.VisuPagesActive)
                    {
                        foreach (var t in subDirList)
                        {
                            // Folders are listed without any access check, each with a
                            // root-relative path using forward slashes.
                            visuElements.Add(new { name = t.Name, type = "folder", path = t.FullName.Remove(0, VfsPath.Length).Replace('\\', '/') });
                        }

                        foreach (var t in visuFileList)
                        {
                            // Uses the same file-name-based rule as CheckViAccess, reading the
                            // right from the profile fetched above.
                            var accessRight = profile.GetViAccessRight(Path.ChangeExtension(t.Name, "vi"));
                            var exists = accessRight == VALTABEXProfile.AccessRight.FullAccess || 
                                accessRight == VALTABEXProfile.AccessRight.ReadOnly;
                            if (exists)
                            {
                                visuElements.Add(new { alias = t.Name, type = "file", items = true, path = t.FullName.Remove(0, VfsPath.Length).Replace('\\', '/') });
                            }
                        }
                    }
                   
                    // The total equals the number of entries actually returned.
                    return new ExtDirectResult(true, visuElements.Count, visuElements);
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
