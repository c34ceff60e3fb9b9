/*
 * Routes log entries to a static CreateLogEntry method found by reflection in an external
 * interface assembly. When no such method is bound, it falls back to Debug.WriteLine with the
 * entry type as the category. The constructor does the lookup once. The shared instance is created
 * lazily by Instance, and Cle is a static shortcut through it.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace VALTABEX.Project.Data.Export
{
    public class DebugHandler
    {
        #region Fields

        /// <summary>
        /// Null until the constructor binds the reflected method; CreateLogEntry checks it to
        /// choose the target.
        /// </summary>
        public Action<Object, EventLogEntryType> ValtabexDebugEngineCreateLogEntry = null;

        static DebugHandler _Instance = null;

        #endregion

        /// <summary>
        ///     /// Initializes a new instance of the DebugHandler class. 
        /// </summary>
        public DebugHandler()
        {
            Assembly interfaceAssembly = Assembly.Load("VALTABEX.Interface, Version=1.0.0.0, Culture=neutral, PublicKeyToken=4266c63e5e16228a");

            if (interfaceAssembly != null)
            {
                Type type = interfaceAssembly.GetType("VALTABEX.Interface.Static.DebugEngine");
                // Only a public static overload taking exactly (Object, EventLogEntryType)
                // matches, so the delegate built below fits its signature.
                MethodInfo methodInfo = type.GetMethod("CreateLogEntry", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(Object), typeof(EventLogEntryType) }, null);

                if (methodInfo != null)
                {
                    Action<Object, EventLogEntryType> del = (Action<Object, EventLogEntryType>)Delegate.CreateDelegate(typeof(Action<Object, EventLogEntryType>), methodInfo);
                    ValtabexDebugEngineCreateLogEntry = del;
                }
            }
        }

        #region Methods

        public void CreateLogEntry(Object data, EventLogEntryType logEntryType)
        {
            if (ValtabexDebugEngineCreateLogEntry != null)
            {
                ValtabexDebugEngineCreateLogEntry(data, logEntryType);
            }
            else
            {
                // Debug.WriteLine is compiled in only when DEBUG is defined, so without a bound
                // method a release build drops the entry.
                Debug.WriteLine(data, logEntryType.ToString());
            }
        }

        #endregion

        #region Properties

        public static DebugHandler Instance
        {
            get
            {
                // The instance is created on first use, and the assembly lookup runs at that
                // moment.
                if (_Instance == null)
                {
                    _Instance = new DebugHandler();
                }
                return _Instance;
            }
        }

        #endregion

        #region Static Methods

        public static void Cle( object data, EventLogEntryType logEntryType )
        {
            Instance.CreateLogEntry( data, logEntryType );
        }

        #endregion
    }
}
