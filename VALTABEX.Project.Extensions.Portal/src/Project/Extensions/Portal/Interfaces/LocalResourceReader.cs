/*
 * Reads a resource by path into a stream and may update the MIME type through the ref argument.
 */
using System.IO;

namespace VALTABEX.Project.Extensions.Portal.Interfaces
    {
    public delegate Stream LocalResourceReader(string path, ref string mimeType);
    }
