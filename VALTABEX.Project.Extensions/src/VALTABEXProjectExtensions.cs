/*
 * Finds and creates a project's extension objects on first use, keeps them in a dictionary keyed
 * by extension ID, and answers lookups from it. Every member that reaches the items goes through
 * loadedItems, so the first GetExtension, GetExtensions, Items, ItemArray or HandleValtabexState
 * call triggers the assembly scan, and later calls reuse the result. Project state changes fan out
 * to each extension's own HandleValtabexState, with failures logged and kept in LastException. The
 * remaining members are plain settings for configuration storage, service wiring and access
 * levels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Extensions
{
    /// <summary>
    /// The extensions of a project: every extension class found in the VALTABEX.Project.Extensions.*
    /// assemblies beside the program, each created once, in the order of their names. The
    /// project's start and stop states are handed on to each of them.
    /// </summary>
    [Serializable()]
    public class VALTABEXProjectExtensions : ExtensionCore, IBCONExtensions
    {
        #region Private Members
            /// <summary>
            /// Kept out of field serialization; whenever it is null, loadedItems builds it again
            /// with a fresh scan.
            /// </summary>
            [NonSerialized()]
            private IDictionary<string, IBCONExtension> _Items;
            private IDataFolder<IExtensionBase> _ConfigurationFolder;
            private IServiceProxy _ServiceProxy;
            private IServiceStub _ServiceStub;
            private IOperators _AccessManager;
            private int _AccessLevelRead;
            private int _AccessLevelWrite;
            private AccessPermissionType _AccessPermission = AccessPermissionType.ReadWrite;
            private bool _RaiseClientInfoEvents;
            private bool _MaintainClientCache;
            private bool _Active = true;
            /// <summary>
            /// Holds only the most recent failure, from either loading an assembly or handing on a
            /// state; earlier failures are only in the log.
            /// </summary>
            private Exception _LastException;
        #endregion
        #region Constructor
            public VALTABEXProjectExtensions()
            {
            }
            /// <summary>
            /// The base constructor restores only the ID; the other fields keep their initial
            /// values, and loadedItems builds the items again.
            /// </summary>
            internal VALTABEXProjectExtensions(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context)
                : base(FieldData, Context)
            {
            }
        #endregion
        #region Loading
            /// <summary>
            /// Creates the extensions on first use.
            /// </summary>
            private IDictionary<string, IBCONExtension> loadedItems()
            {
                // Returns the cached dictionary once it is built, so the scan and the object
                // creation happen a single time per instance.
                if (_Items != null) return _Items;
                List<IBCONExtension> Found = new List<IBCONExtension>();
                // Scans only the files in the program's base directory that match the name
                // pattern, not subfolders.
                foreach (string File in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "VALTABEX.Project.Extensions.*.dll"))
                {
                    try
                    {
                        // A type qualifies when it implements IBCONExtension, is not abstract
                        // (which also rules out interfaces) and has a public parameterless
                        // constructor. If one constructor throws, the rest of that assembly's
                        // types are skipped, but extensions already created from it stay in Found.
                        foreach (Type ExtensionType in Assembly.LoadFrom(File).GetExportedTypes())
                            if (typeof(IBCONExtension).IsAssignableFrom(ExtensionType) && !ExtensionType.IsAbstract && ExtensionType.GetConstructor(Type.EmptyTypes) != null)
                                Found.Add((IBCONExtension)Activator.CreateInstance(ExtensionType));
                    }
                    catch (Exception E)
                    {
                        // A bad assembly is logged and skipped, so the remaining files are still
                        // scanned.
                        _LastException = E;
                        DebugEngine.CreateLogEntry("Extension assembly " + File + " could not be loaded: " + E.Message, System.Diagnostics.EventLogEntryType.Warning);
                    }
                }
                _Items = new Dictionary<string, IBCONExtension>();
                // Sorting by Name with ordinal comparison before insertion decides which of two
                // extensions with the same ID is kept: the one whose name sorts first. Later ones
                // are dropped without a log entry.
                foreach (IBCONExtension Extension in Found.OrderBy(Extension => Extension.Name, StringComparer.Ordinal))
                    if (!_Items.ContainsKey(Extension.ID)) _Items.Add(Extension.ID, Extension);
                return _Items;
            }
        #endregion
        #region Interface IBCONExtensions
            public IBCONExtension GetExtension(string ID, string ClientID)
            {
                IBCONExtension Extension;
                // ClientID takes no part in the lookup; an unknown ID gives null rather than an
                // exception.
                return loadedItems().TryGetValue(ID, out Extension) ? Extension : null;
            }
            public IBCONExtension GetExtension(string ID)
            {
                // Passes the collection's own ID as the client.
                return GetExtension(ID, _ID);
            }
            public IBCONExtension[] GetExtensions(string ClientID)
            {
                // Returns every extension whatever the client is.
                return ItemArray;
            }
            public IBCONExtension[] GetExtensions()
            {
                return GetExtensions(_ID);
            }
            /// <summary>
            /// Hands the state on to every extension in turn; a failing extension does not stop
            /// the others.
            /// </summary>
            public void HandleValtabexState(IBCONProject Project, ValtabexState State)
            {
                // An inactive collection passes on no state at all, so none of its extensions
                // loads or releases its instance.
                if (!_Active) return;
                foreach (IBCONExtension Extension in ItemArray)
                {
                    try
                    {
                        // ExtensionBase catches its own load and release errors; this catch covers
                        // anything that still escapes, so the next extension is always reached.
                        Extension.HandleValtabexState(Project, State);
                    }
                    catch (Exception E)
                    {
                        _LastException = E;
                        DebugEngine.CreateLogEntry("Extension " + Extension.Name + " failed at " + State + ": " + E.Message, System.Diagnostics.EventLogEntryType.Error);
                    }
                }
            }
        #endregion
        #region Interface IExtensionCollection
            public IDataFolder<IExtensionBase> ConfigurationFolder
            {
                get { return _ConfigurationFolder; }
                set { _ConfigurationFolder = value; }
            }
            public IDictionary<string, IBCONExtension> Items
            {
                get { return loadedItems(); }
            }
            public IBCONExtension[] ItemArray
            {
                // Builds a fresh array from the dictionary's values on every read, so callers can
                // change the array without touching the collection.
                get { return loadedItems().Values.ToArray(); }
            }
            public Exception LastException
            {
                get { return _LastException; }
            }
            public IServiceProxy ServiceProxy
            {
                get { return _ServiceProxy; }
                set { _ServiceProxy = value; }
            }
            public IServiceStub ServiceStub
            {
                get { return _ServiceStub; }
                set { _ServiceStub = value; }
            }
            public IOperators AccessManager
            {
                get { return _AccessManager; }
                set { _AccessManager = value; }
            }
            public int AccessLevelRead
            {
                get { return _AccessLevelRead; }
                set { _AccessLevelRead = value; }
            }
            public int AccessLevelWrite
            {
                get { return _AccessLevelWrite; }
                set { _AccessLevelWrite = value; }
            }
            public AccessPermissionType AccessPermission
            {
                get { return _AccessPermission; }
                set { _AccessPermission = value; }
            }
            public bool RaiseClientInfoEvents
            {
                get { return _RaiseClientInfoEvents; }
                set { _RaiseClientInfoEvents = value; }
            }
            public bool MaintainClientCache
            {
                get { return _MaintainClientCache; }
                set { _MaintainClientCache = value; }
            }
            public bool Active
            {
                get { return _Active; }
                set { _Active = value; }
            }
            public string Impersonate(string OperatorID)
            {
                // Returns this collection's ID whatever OperatorID is given.
                return _ID;
            }
        #endregion
    }
}
