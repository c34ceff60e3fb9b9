/*
 * Serves named resources as streams, looking first in an in-memory byte cache, then under
 * LocalResourcePath, then under each additional path in list order, and last among the manifest
 * resources of ResourceAssembly. Disk paths are resolved against a base folder and rejected when
 * they land outside it. The cache holds byte arrays whose summed length is tracked in
 * _CurrentCacheSize and kept at or below MaxCacheSize by evicting the oldest entries, with
 * _AccessLock guarding the updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace VALTABEX.Repository {
  public class ResourceCache {
    /// <summary>
    /// Insertion order doubles as eviction order: index 0 is always the oldest entry.
    /// </summary>
    private OrderedDictionary _CacheList = new OrderedDictionary();
    private object _AccessLock = new object();

    public ResourceCache(int maxCacheSize) {
      LocalResourcePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      MaxCacheSize = maxCacheSize;
      FileSystemCaching = true;
      ResourceAssembly = Assembly.GetExecutingAssembly();
    }

    public Assembly ResourceAssembly { get; set; }

    public Int32 MaxCacheSize { get; private set; }
    public String LocalResourcePath { get; set; }

    private List<String> _AdditionalLocalResourcePaths = new List<String>();
    public List<String> AdditionalLocalResourcePaths {
      get {
        return _AdditionalLocalResourcePaths;
      }
    }
    public Boolean FileSystemCaching { get; set; }

    public Stream this[String key] {
      get {
        // A missing key gives null; a hit wraps the cached bytes in a fresh MemoryStream, so each
        // caller gets its own read position.
        Byte[] data = _CacheList[key] as Byte[];
        MemoryStream s = null; ;
        if (data != null) {
          s = new MemoryStream(data);
        }
        return s;
      }
    }
    public Boolean Contains(String key) {
      return _CacheList.Contains(key);
    }

    private Int32 _CurrentCacheSize = 0;
    public Int32 CurrentCacheSize {
      get { return _CurrentCacheSize; }
    }

    private void Add(String key, Byte[] data) {
      Byte[] keyToDelete; 
      lock (_AccessLock) {
        // Dropping any existing entry first keeps the size counter from counting the same key
        // twice; an item larger than MaxCacheSize is then not stored at all.
        Remove(key);

        if (data.Length > this.MaxCacheSize) { return; }

        // Evicts oldest first: with MaxCacheSize 100, size 80 and 50 new bytes, entries are
        // removed until at most 50 bytes remain.
        while (CurrentCacheSize + data.Length > this.MaxCacheSize) {
          Debug.Write("Cache full -> removing element ...");
          keyToDelete = (Byte[])_CacheList[0];
          _CacheList.RemoveAt(0);
          _CurrentCacheSize -= keyToDelete.Length;
          Debug.WriteLine("new size: " + _CurrentCacheSize);
        }

        _CurrentCacheSize += data.Length;
        Debug.WriteLine("Adding Resource: " + key + " [" + _CurrentCacheSize.ToString() + " Bytes]");
        _CacheList.Add(key, data);
      }
    }
    private Boolean Remove(Int32 index) {
      if ((index >= _CacheList.Count) || (index < 0)) { return false; }

      lock (_AccessLock) {
        Byte[] value = (Byte[])_CacheList[index];
        _CacheList.RemoveAt(index);
        _CurrentCacheSize -= value.Length;
      }
      return true;
    }
    private Boolean Remove(String key) {
      if (String.IsNullOrEmpty(key) || (!_CacheList.Contains(key))) { return false; }

      lock (_AccessLock) {
        Byte[] value = (Byte[])_CacheList[key];
        _CacheList.Remove(key);
        _CurrentCacheSize -= value.Length;
      }
      return true;
    }

    public Stream TryGetResource(String requestedResource) {
      String resourceNamespace = ResourceAssembly.GetName().Name;
      return TryGetResource(requestedResource, resourceNamespace);
    }
    public Stream TryGetResource(String requestedResource, Object scopeObject) {
      // A non-null scope object supplies its type's namespace as the manifest prefix; null falls
      // back to the assembly's simple name.
      if (scopeObject != null) {
        String resourceNamespace = scopeObject.GetType().Namespace;
        return TryGetResource(requestedResource, resourceNamespace);
      } else {
        return TryGetResource(requestedResource);
      }
    }
    public Stream TryGetResource(String requestedResource, String resourceNamespace) {
      // Search order is cache, LocalResourcePath, additional paths, then the assembly manifest;
      // the first hit wins.
      Stream s = this[requestedResource];

      if (s != null) {
        return s;
      }

      String resourceName = String.Empty;

      //try to get resource from file system
      String filePath = requestedResource.Replace("/", "\\");
      // Forward slashes become backslashes, and a path that escapes the base yields null, which
      // TryReadFromDisk treats as not found.
      String pathToResource = CombineWithinBase(LocalResourcePath, filePath);
      s = TryReadFromDisk(pathToResource);
      resourceName = pathToResource;

      //try additional resource paths
      if (s == null) {
        foreach (String possibleResourcePath in AdditionalLocalResourcePaths) {
          pathToResource = CombineWithinBase(possibleResourcePath, filePath);
          s = TryReadFromDisk(pathToResource);
          if (s != null) {
            //match found
            resourceName = pathToResource;
            break;
          }
        }
      }
      //request is not in file system -> get resource from assembly

      if (s == null) {
        String manifestResourceName = GetResourceName(resourceNamespace + ".Resources", requestedResource.Split('/', '\\'));
        s = ResourceAssembly.GetManifestResourceStream(manifestResourceName);
        if (s != null) {
          resourceName = manifestResourceName;
        }
      }

      if (!String.IsNullOrEmpty(resourceName)) {
        Debug.WriteLine("Loading Resource " + resourceName);
      }

      return s;
    }

    protected String GetResourceName(String baseNamespace, String[] zSegments) {
      String resourceName = String.Empty;

      Int32 dotPosition;
      List<String> segments = new List<String>();
      // Folder segments (all but the last) get '-' replaced by '_' while the file name keeps its
      // dashes, so ["js","a-b","c-d.js"] becomes base.js.a_b.c-d.js; the caller's array is changed
      // in place.
      for (Int32 i = 0; i < zSegments.Length; i++) {
        dotPosition = zSegments[i].IndexOf('.');
        if ((i < zSegments.Length - 1)) {
          //replace all - with _
          zSegments[i] = zSegments[i].Replace('-', '_');
        } 
        segments.Add(zSegments[i].Replace('/', '.'));
      }
      resourceName = String.Join(".", segments.ToArray());
      return baseNamespace + "." + resourceName;
    }

    private static String CombineWithinBase(String basePath, String relativePath) {
      // An empty base means the current directory; the trailing separator stops a sibling such as
      // "www2" from passing as inside "www".
      String baseFull = Path.GetFullPath(String.IsNullOrEmpty(basePath) ? "." : basePath);
      if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString())) {
        baseFull += Path.DirectorySeparatorChar;
      }
      String fullPath = Path.GetFullPath(Path.Combine(baseFull, relativePath));
      // Example: base C:\app\www with "..\x.txt" resolves to C:\app\x.txt, which lacks the prefix
      // C:\app\www\, so null is returned; the prefix check ignores case.
      return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
    }

    private Stream TryReadFromDisk(String filePath) {
      Stream fs = null;

      if (!String.IsNullOrEmpty(filePath)) {
        FileInfo file = new FileInfo(filePath);

        if (file.Exists) {
          fs = file.OpenRead();
        }
      }
      return fs;
    }
  }
}
