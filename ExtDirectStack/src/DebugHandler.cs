/*
 * Forwards log entries to an optional external static logging method that is found by reflection
 * when the handler is built. The constructor tries to load a strong-named assembly and, if it and
 * a matching static CreateLogEntry(object, EventLogEntryType) exist, binds that method to a
 * delegate; otherwise the delegate stays null and every log call is silently dropped. The static
 * Cle shortcut goes through a lazily created shared instance, so the lookup runs on first use.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace ExtDirectStack
{


    public class DebugHandler
    {

        public Action<object, EventLogEntryType> ValtabexDebugEngineCreateLogEntry;
        private static DebugHandler _Instance;
        private object lockObj = new object();
        public DebugHandler()
        {

            Assembly assm = null;
            try
            {
                assm = Assembly.Load("VALTABEX.Interface, Version=1.0.0.0, Culture=neutral, PublicKeyToken=4266c63e5e16228a");
            }
            catch (System.IO.FileNotFoundException)
            {
                // Assembly not installed; logging stays disabled.
            }
            // Only a missing file is caught above; other load errors propagate out of the
            // constructor.
            if (assm != null)
            {
                Type t = assm.GetType("VALTABEX.Interface.Static.DebugEngine");
                // The parameter list must match exactly; any other signature yields null and
                // leaves logging off.
                MethodInfo compileMethodInfo = t.GetMethod("CreateLogEntry", BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(object), typeof(EventLogEntryType) }, null);
                if (compileMethodInfo != null)
                {
                    Action<object, EventLogEntryType> createLogEntryDelegat = (Action<object, EventLogEntryType>)Delegate.CreateDelegate(typeof(Action<object, EventLogEntryType>), compileMethodInfo);
                    ValtabexDebugEngineCreateLogEntry = createLogEntryDelegat;
                }
            }
        }

        public void CreateLogEntry(object data, EventLogEntryType logEntryType)
        {
            if (ValtabexDebugEngineCreateLogEntry != null)
            {
                ValtabexDebugEngineCreateLogEntry(data, logEntryType);
            }

        }


        public static DebugHandler Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new DebugHandler();
                }
                return _Instance;
            }
        }

        public static void Cle(object data, EventLogEntryType logEntryType)
        {
            Instance.CreateLogEntry(data, logEntryType);
        }
    }
}
