/*
 * Exposes a directory tree under the controller's VirtualFileSystemRoot to remote callers. It can
 * list folders, read files as text or bytes, and pull single entries out of container files. Each
 * public method strips one leading slash from the client path, combines it with the root and
 * normalizes it with Path.GetFullPath. IsInsideFileSystemRoot then checks the result before any
 * disk access. Results come back as an ExtDirectResult (success, total, result) or, when
 * rawResponse is set, as a RawResponse carrying bytes and a MIME type taken from the file name. A
 * path outside the root, a missing file or any exception falls through to an empty default
 * response of the requested kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using ExtDirectStack;
using ExtDirectStack.Attributes;
using ExtDirectStack.ClassExtensions;

using VALTABEX.Interface.Static.Filters;
using VALTABEX.Repository;

using VALTABEX.Interface.Project;
using VALTABEX.Project.Extensions.Portal.Configuration;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Logic
{
  /// <summary>
  /// This class provides all global <see cref="ExtDirectStack"/> remote method calls.
  /// </summary>
  class FileSystemLogic
  {
    /// <summary>
    /// Project instance for whish the controller is present.
    /// </summary>
    private IBCONProject _HostingProject;
    /// <summary>
    /// Supplies VirtualFileSystemRoot, the directory that every client path in this class is
    /// resolved against.
    /// </summary>
    private Controller _Controller;

    /// <summary>
    /// Standard constructor to initialize the presenting <see cref="IBCONProject"/>.
    /// </summary>
    /// <param name="project">Presenting <see cref="IBCONProject"/>.</param>
    public FileSystemLogic(IBCONProject project, Controller controller)
    {
      _HostingProject = project;
      this._Controller = controller;
    }

    /// <summary>
    /// Returns the children of one folder as tree nodes, with folders first and then files. Each
    /// group is filtered and sorted on its own. An empty baseNode or "/" lists the root itself.
    /// </summary>
    [ExportMethod("FileSystem")]
    public object BrowseFileSystem(FilterLink filters, List<Sorter> sorters, string baseNode)
    {
      /* Make ExtDirect call respond */
      ExtDirectResult response = new ExtDirectResult();

      // A leading slash would make Path.Combine treat baseNode as rooted and drop the virtual
      // root, so one slash is removed. For example, "/docs" becomes "docs".
      if (baseNode.StartsWith("/"))
      {
        baseNode = baseNode.Substring(1);
      }
      
      // GetFullPath collapses ".." segments, so the containment check sees the real target. For
      // example, root C:\vfs with "a/../.." resolves to C:\ and is rejected.
      string targetFolder = Path.GetFullPath(Path.Combine(_Controller.VirtualFileSystemRoot, baseNode));

      if (IsInsideFileSystemRoot(targetFolder))
      {
        try
        {
          var results = new List<object>();
          var dirs = new List<DirectoryInfo>();
          var files = new List<FileInfo>();
          // GetAttributes throws for a missing path, and the catch below turns that into the
          // default unsuccessful response.
          var attr = File.GetAttributes(targetFolder);

          // A path that names a file rather than a folder yields no listing and leaves success
          // unset.
          if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
          {
            DirectoryInfo d = new DirectoryInfo(targetFolder);
            // When the client sends no sorters, DefaultIfEmpty substitutes a single sort by Name.
            dirs.AddRange(d.GetDirectories().FilterBy(filters).OrderBy(sorters.DefaultIfEmpty(new Sorter("Name"))));
            files.AddRange(d.GetFiles().FilterBy(filters).OrderBy(sorters.DefaultIfEmpty(new Sorter("Name"))));

            foreach (var folder in dirs)
            {
              // Folder nodes are non-leaf and not yet loaded. The key is the root-relative path
              // with forward slashes: root C:\vfs and folder C:\vfs\a\b give "/a/b", which this
              // method accepts back as baseNode.
              results.Add(new
              {
                text = folder.Name,
                iconCls = "folder",
                leaf = false,
                loaded = false,
                //Note key should be without root folder name!
                key = folder.FullName.Remove(0, _Controller.VirtualFileSystemRoot.Length)
                                     .Replace('\\', '/'),
                data = new { }
              });
            }
            foreach (var file in files)
            {
              // File nodes are leaves whose key is built the same way and can be passed to the
              // Load methods.
              results.Add(new
              {
                text = file.Name,
                iconCls = "file",
                leaf = true,
                //Note key should be without root folder name!
                key = file.FullName.Remove(0, _Controller.VirtualFileSystemRoot.Length)
                                   .Replace('\\', '/')
              });
            }

            // success is set only after both lists were built. Every other path returns the
            // default result.
            response.success = true;
            response.total = results.Count;
            response.result = results;
          }

        }
        catch 
        {
          //Keep the default ExtDirect Response
        }
      }

      return response;
    }

    /// <summary>
    /// Decides containment by a case-insensitive string prefix on normalized paths. An empty root
    /// means the current directory, and trailing separators are trimmed. So root C:\vfs\ accepts
    /// C:\vfs and C:\vfs\x but not C:\vfsOther. fullPath must already be normalized by GetFullPath.
    /// </summary>
    private bool IsInsideFileSystemRoot(string fullPath)
    {
      string root = _Controller.VirtualFileSystemRoot;
      root = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root)
                 .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

      return fullPath.Equals(root, StringComparison.InvariantCultureIgnoreCase)
          || fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Shortcut for LoadTextFile that returns the text inside an ExtDirectResult.
    /// </summary>
    [ExportMethod("FileSystem")]
    public object LoadFile(string filePath)
    {
      return this.LoadTextFile(filePath, false);
    }

    /// <summary>
    /// Reads a whole file as text. With rawResponse the text is re-encoded as UTF-8 bytes and given
    /// a MIME type from the file extension; otherwise the string itself is the result.
    /// </summary>
    [ExportMethod("FileSystem")]
    public object LoadTextFile(string filePath, bool rawResponse)
    {
      if (filePath.StartsWith("/"))
      {
        filePath = filePath.Substring(1);
      }

      ExtDirectResult erg = null;
      RawResponse raw = null;

      /* Make ExtDirect call respond */
      string targetFile = Path.GetFullPath(Path.Combine(_Controller.VirtualFileSystemRoot, filePath));

      if (IsInsideFileSystemRoot(targetFile))
      {
        FileInfo fileinfo = new FileInfo(targetFile);
        try
        {

          // FileInfo.Exists is false for directories and missing files, so both skip to the
          // default response.
          if (fileinfo.Exists)
          {
            // Returning from inside the using block still disposes the reader.
            using (var reader = new StreamReader(targetFile))
            {
              if (rawResponse)
              {
                raw = new RawResponse();
                // StreamReader decodes with its detected or default encoding, so the bytes sent
                // are UTF-8 whatever the on-disk encoding was.
                raw.Data = Encoding.UTF8.GetBytes(reader.ReadToEnd());
                raw.MimeType = SimpleWebServer.GetMimeTypeFromResourceName(targetFile);

                return raw;
              }
              else
              {
                erg = new ExtDirectResult();
                erg.result = reader.ReadToEnd();
                erg.success = true;

                return erg;
              }
            }
          }

        }
        catch
        {
          //Keep the default ExtDirect Response
        }
      }

      //Standard Umbrella no answer case
      if (rawResponse)
      {
        // On failure the caller gets an empty RawResponse, or an ExtDirectResult whose success
        // stays unset, matching the requested format.
        return new RawResponse();
      }
      else
      {
        return new ExtDirectResult();
      }
    }

    /// <summary>
    /// Uses the same path handling and fallbacks as LoadTextFile, but returns the file's bytes
    /// unchanged, either raw or as the result of an ExtDirectResult.
    /// </summary>
    [ExportMethod("FileSystem")]
    public object LoadBinaryFile(string filePath, bool rawResponse)
    {
      if (filePath.StartsWith("/"))
      {
        filePath = filePath.Substring(1);
      }

      ExtDirectResult erg = null;
      RawResponse raw = null;

      /* Make ExtDirect call respond */
      string targetFile = Path.GetFullPath(Path.Combine(_Controller.VirtualFileSystemRoot, filePath));

      if (IsInsideFileSystemRoot(targetFile))
      {
        FileInfo fileinfo = new FileInfo(targetFile);
        try
        {

          if (fileinfo.Exists)
          {
            if (rawResponse)
            {
              raw = new RawResponse();
              raw.Data = File.ReadAllBytes(targetFile);
              raw.MimeType = SimpleWebServer.GetMimeTypeFromResourceName(targetFile);

              return raw;
            }
            else
            {
              erg = new ExtDirectResult();
              erg.result =  File.ReadAllBytes(targetFile);
              erg.success = true;

              return erg;
            }
          }

        }
        catch
        {
          //Keep the default ExtDirect Response
        }
      }

      //Standard Umbrella no answer case
      if (rawResponse)
      {
        return new RawResponse();
      }
      else
      {
        return new ExtDirectResult();
      }
    }

    /// <summary>
    /// Opens a container file inside the root and returns the single entry named by dataPath. Only
    /// vfsFilePath goes through the root check; dataPath is looked up inside the container.
    /// </summary>
    [ExportMethod("FileSystem")]
    public object LoadVfsData(string vfsFilePath, string dataPath, bool rawResponse, ExtDirectStack.Invoker.MetaInformation metaInfo)
    {
      RawResponse raw = null;
      ExtDirectResult erg = null;

      vfsFilePath = vfsFilePath.StartsWith("/") ? vfsFilePath.Substring(1) : vfsFilePath;

    
      string targetFile = Path.GetFullPath(Path.Combine(_Controller.VirtualFileSystemRoot, vfsFilePath));

      if (IsInsideFileSystemRoot(targetFile))
      {
        try
        {
          if (File.Exists(targetFile))
          {
            var vfs = VirtualFileSystem.CreateFromContainer(targetFile);

            // A missing entry yields an empty byte array rather than an exception.
            var content = vfs.Contains(dataPath) ? vfs.Get(dataPath).Content : new byte[0];
            var mimeType = SimpleWebServer.GetMimeTypeFromResourceName(dataPath);

            // The MIME type of dataPath decides whether the non-raw result is sent as a UTF-8
            // string. For example, a json entry becomes text, while an image stays a byte array.
            var probablyPureString = mimeType.Contains("text") || mimeType.Contains("json");
            
            if (rawResponse)
            {
              // For raw requests, a missing entry sets the HTTP status to 404 while the empty
              // content is still returned.
              if (!vfs.Contains(dataPath))
              {
                metaInfo.Context.Response.StatusCode = 404;
              }

              raw = new RawResponse();
              raw.Data = content;
              raw.MimeType = mimeType;

              return raw;
            }
            else
            {
              erg = new ExtDirectResult();
              erg.result =  probablyPureString ? Encoding.UTF8.GetString(content) : (object)content;
              erg.success = true;
              return erg;
            }
          }
        }
        catch
        { }
      }

     
      // Reached when the container lies outside the root, does not exist or fails to open.
      if (rawResponse)
      {
        return new RawResponse();
      }
      else
      {
        return new ExtDirectResult();
      }
    }
  }
}
