/*
 * Lets the portal create and release the measurement point controller: LoadInstance makes a new
 * Controller from the state object, Instance exposes it, and ReleaseInstance drops it. Description
 * prefers the assembly's description attribute over the fixed text.
 */
using System;
using System.Reflection;

using VALTABEX.Interface.Project;
using VALTABEX.Project.Extensions.Portal.Interfaces;

namespace VALTABEX.Project.Extensions.Portal._21_MeasurmentPointConfiguration
{
    /// <summary>
    /// The measurement point module as the portal docks it: creates the Controller with the hosting project.
    /// </summary>
    public class Extension : ExtensionBase, IDockableExtension
    {
        private Controller _Controller;

        public Extension()
        {
            _ID = "8e3d52a1-6f0c-4b7a-a9d4-1c5b7e92f036";
            _Name = "VALTABEX.Project.Extensions.Portal._21_MeasurmentPointConfiguration";
        }

        public string Description
        {
            get
            {
                string description = "VALTABEX.Project.Extensions.Portal._21_MeasurmentPointConfiguration Extension-Template";
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // Only a present, non-empty description replaces the fixed text.
                if (attributes.Length > 0 && ((AssemblyDescriptionAttribute)attributes[0]).Description != "")
                {
                    description = ((AssemblyDescriptionAttribute)attributes[0]).Description;
                }
                return description;
            }
        }

        public object Instance
        {
            get { return _Controller; }
        }

        public bool LoadInstance(object state)
        {
            if (CanStart())
            {
                // The as cast turns any state that is not an IBCONProject into null, and that null
                // goes to the Controller.
                _Controller = new Controller(state as IBCONProject);
                return true;
            }
            return false;
        }

        public bool ReleaseInstance()
        {
            // Only the reference is cleared; Instance gives null until LoadInstance runs again.
            _Controller = null;
            return true;
        }

        public bool CanStart()
        {
            // No condition is checked, so LoadInstance always succeeds.
            return true;
        }
    }
}
