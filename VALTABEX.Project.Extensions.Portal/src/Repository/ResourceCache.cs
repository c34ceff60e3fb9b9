using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Collections.Specialized;

namespace VALTABEX.Repository
{
    /// <summary>
    /// Byte cache keyed by the requested resource name and kept in insertion order, so the oldest
    /// entry is evicted first. _CurrentCacheSize must always equal the summed lengths of the stored
    /// arrays and stay at or below MaxCacheSize.
    /// </summary>
    public class ResourceCache
    {
        int _CurrentCacheSize;
        OrderedDictionary _CacheList = new OrderedDictionary();
        object _AccessLock = new object();
        List<string> _AdditionalLocalResourcePaths = new List<string>();        
        

        public ResourceCache(int maxCacheSize)
        {                   
            // By default the disk root is the folder that holds this assembly.
            LocalResourcePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            MaxCacheSize = maxCacheSize;
            FileSystemCaching = true;
            ResourceAssembly = Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// The assembly where embedded resources are searched for.
        /// </summary>        
        public Assembly ResourceAssembly
        {
            get; set;
        }

        /// <summary>
        /// The maximum size of cached data in bytes.
        /// </summary>
        public int MaxCacheSize
        {
            get; private set;
        }


        /// <summary>
        /// The file path to the local resource folder where files are searched for when present in disk.
        /// </summary>
        public string LocalResourcePath
        {
            get; set;
        }

        /// <summary>
        /// Additional File paths to locate local resources.
        /// </summary>
        public List<string> AdditionalLocalResourcePaths
        {
            get { return _AdditionalLocalResourcePaths; }
        }


        /// <summary>
        /// Flag for file system based resolution of resources.
        /// </summary>
        public bool FileSystemCaching
        {
            get; set;
        }


        /// <summary>
        /// Gets a cached item by key, or null if the item is not cached.
        /// </summary>
        public Stream this[string key]
        {
            get
            {
                // Each call wraps the cached bytes in a new MemoryStream, so callers can read and
                // dispose it without affecting the cache. A missing key gives null.
                byte[] output = _CacheList[key] as byte[];
                MemoryStream ms = null;
                if (output != null)
                {
                    ms = new MemoryStream(output);
                }

                return ms;
            }
        }

        public bool Contains(string key)
        {
            return _CacheList.Contains(key);
        }

        /// <summary>
        /// Returns the current cache size counting all bytes
        /// </summary>
        public int CurrentCacheSize
        {
            get { return _CurrentCacheSize; }
        }


        /// <summary>
        /// Adds an item to the cache guaranteeing that's there's room
        /// </summary>
        void Add(string key, byte[] data)
        {
            lock (_AccessLock)
            {
                // If the key alread exists remove it and update cache size
                Remove(key);

                // An item larger than the whole cache is not stored. Because Remove ran first, any
                // older copy under the same key is gone as well.
                if (data.Length > MaxCacheSize)
                    return; // too large for our size

                // Make sure there's room for the new item
                while (CurrentCacheSize + data.Length > MaxCacheSize)
                {
                    byte[] itemToRemove = (byte[])_CacheList[0];
                    _CacheList.RemoveAt(0);
                    _CurrentCacheSize = _CurrentCacheSize - itemToRemove.Length;
                }
                
                // The counter and the dictionary change together under the lock, so the size
                // invariant holds.
                _CurrentCacheSize = _CurrentCacheSize + data.Length;
                _CacheList.Add(key, data);
            }
        }

        bool Remove(int index)
        {
            // An index out of range returns false and leaves the cache unchanged.
            if (index >= _CacheList.Count || index < 0)
                return false;

            lock (_AccessLock)
            {
                byte[] itemToRemove = (byte[])_CacheList[index];
                _CacheList.RemoveAt(index);
                _CurrentCacheSize = _CurrentCacheSize - itemToRemove.Length;
            }

            return true;
        }

        bool Remove(string key)
        {                        
            // A null, empty or unknown key returns false, so Add can call this for new keys
            // without effect.
            if (string.IsNullOrEmpty(key) || !_CacheList.Contains(key))
                return false;

            lock (_AccessLock)
            {
                byte[] itemToRemove = (byte[])_CacheList[key];
                _CacheList.Remove(key);
                _CurrentCacheSize = _CurrentCacheSize - itemToRemove.Length;
            }

            return true;
        }


        public Stream TryGetResource(string requestedResource)
        {
            string nameSpace = ResourceAssembly.GetName().Name;
            return TryGetResource(requestedResource, nameSpace);
        }

        /// <summary>
        /// Retrieves an embedded resource from an object's namespace.
        /// </summary>
        public Stream TryGetResource(string requestedResource, object scopeObject)
        {
            if (scopeObject != null)
            {
                string resourceNamespace = scopeObject.GetType().Namespace;
                return TryGetResource(requestedResource, resourceNamespace);
            }
            else
            {
                return TryGetResource(requestedResource);
            }
        }


        /// <summary>
        /// The most useful method that retrieves a static resource out of the cache or as a resource
        /// and returns it as a Stream. If the resource doesn't exist you get null returned.
        /// </summary>
        /// <example>
        /// StreamReader sr = new StreamReader( DevResource.TryGetResource("default.html",this) );
        /// </example>
        /// <param name="resourceNamespace">The namespace scope in which the resource is loaded. Resources are namespace scoped.</param>
        /// <returns>Stream</returns>
        public Stream TryGetResource(string requestedResource, string resourceNamespace)
        {
            // A cache hit skips the disk and embedded lookups entirely.
            Stream response = this[requestedResource];
            if (response != null)
                return response;

            // Only the disk path uses backslashes. The original name stays the cache key and is
            // used to build the embedded resource name.
            string requestedResourceLocal = requestedResource.Replace("/", "\\");


            // Lookup order is LocalResourcePath, then each additional path in list order, then
            // embedded resources. The first hit wins.
            string resourcePath = GetPathInsideFolder(LocalResourcePath, requestedResourceLocal);
            response = TryReadFromDisk(resourcePath);

            if (response == null)
            {
                // Check any additional paths
                foreach (var path in this.AdditionalLocalResourcePaths)
                {
                    resourcePath = GetPathInsideFolder(path, requestedResourceLocal);
                    response = TryReadFromDisk(resourcePath);

                    if (response != null)
                        break;
                }
            }

            if (response == null)
            {
                // For example, "css/site-main/a-b.css" under namespace "X" becomes
                // "X.Resources.css.site_main.a-b.css".
                string resourceName = GetResourceName(resourceNamespace + ".Resources", requestedResource.Split('/', '\\'));
                response = ResourceAssembly.GetManifestResourceStream(resourceName);
            }


            // Only resources smaller than 20% of MaxCacheSize are cached; with a maximum of
            // 1,000,000 that means under 200,000 bytes. Larger resources are returned as the open
            // file or resource stream.
            if (response != null && response.Length < 0.2 * MaxCacheSize)
            {
                // Disposing the reader closes the source stream. The caller gets a MemoryStream
                // over the cached copy instead.
                using (BinaryReader Reader = new BinaryReader(response))
                {
                    byte[] buffer = Reader.ReadBytes((int)response.Length);
                    Add(requestedResource, buffer);
                    response = this[requestedResource];
                }
            }

            return response;
        }

 
        protected string GetResourceName(string baseNamespace, string[] zSegments)
        {
            string resourceName = string.Empty;
            List<string> names = new List<string>();

            for (int x = 0; x < zSegments.Length; x++)
            {
                // Only folder segments get '-' turned into '_'. The file name, which is the last
                // segment, keeps its dashes.
                if (x < zSegments.Length -  1)
                    zSegments[x] = zSegments[x].Replace('-', '_');

                // Writes back into zSegments, so the caller's array is modified.
                names.Add(zSegments[x].Replace('/', '.'));
            }

            resourceName = string.Join(".", names.ToArray());
            return baseNamespace + "." + resourceName;
        }


        /// <summary>
        /// Returns the full path only if it stays inside basePath. A relative path that climbs out
        /// with ".." or is absolute gives null, which TryReadFromDisk treats as not found. An empty
        /// base means the current directory.
        /// </summary>
        private static string GetPathInsideFolder(string basePath, string relativePath)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            string fullPath = Path.GetFullPath(Path.Combine(fullBase, relativePath));

            // The trailing separator stops a base like "C:\web" from matching a sibling such as
            // "C:\webother".
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;

            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
                return null;

            return fullPath;
        }

        private Stream TryReadFromDisk(string filePath)
        {
            Stream response = null;

            // Try loading from local resource path files all 
            if (!string.IsNullOrEmpty(filePath))
            {
                FileInfo fi = new FileInfo(filePath);

                // A missing file returns null, so the lookup moves on to the next location.
                if (fi.Exists)
                {
                    response = fi.OpenRead();
                }
            }

            return response;
        }

        
    }
}
