/*
 * Lets script in a hosted web page call into the application: the public methods of the
 * COM-visible tray-tool subclass are called from the page, and each one turns its own name and
 * argument array into an event that a subscriber dispatches on by method name.
 */
using System;
using System.Runtime.InteropServices;

namespace GaldaVio
{
    [ComVisible(true)]
    public abstract class BrowserExtensions
    {
        public class InvokeEventArgs : EventArgs
        {
            public readonly string MethodName;
            public readonly object[] Parameters;

            public InvokeEventArgs(string MethodName, object[] Parameters)
            {
                this.MethodName = MethodName;
                this.Parameters = Parameters;
            }
        }

        public delegate void InvokeEvent(object sender, InvokeEventArgs e);

        public event InvokeEvent OnExtensionInvoke;

        /// <summary>
        /// Copies the delegate to a local before testing it, so an unsubscribe between the check
        /// and the call cannot leave a null; with no subscriber the call is simply dropped.
        /// </summary>
        protected void RaiseOnExtensionInvoke(string MethodName, object[] Parameters)
        {
            InvokeEvent aInvokeEvent = OnExtensionInvoke;
            if (aInvokeEvent != null)
            {
                aInvokeEvent(this, new InvokeEventArgs(MethodName, Parameters));
            }
        }
    }

    [ComVisible(true)]
    public class BrowserExtensionsTrayTool : BrowserExtensions
    {
        public void SetHelpVisibility(bool HelpIsVisible)
        {
            const string aMethodName = "SetHelpVisibility";
            object[] aInvokeArgs = { HelpIsVisible };
            RaiseOnExtensionInvoke(aMethodName, aInvokeArgs);
        }

        public void DisplayAlarmsInfo(int AlarmsTotal, int AlarmsNew)
        {
            const string aMethodName = "DisplayAlarmsInfo";
            object[] aInvokeArgs = { AlarmsTotal, AlarmsNew };
            RaiseOnExtensionInvoke(aMethodName, aInvokeArgs);
        }
    }
}
