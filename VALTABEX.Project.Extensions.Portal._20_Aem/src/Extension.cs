/*
 * Lets the portal create and drop the alarm controller: LoadInstance builds a Controller from the
 * state object, Instance returns it, and ReleaseInstance clears it. Description comes from the
 * assembly's description attribute when that attribute carries text.
 */
using System;
using System.Reflection;

using VALTABEX.Interface.Project;
using VALTABEX.Project.Extensions.Portal.Interfaces;

namespace VALTABEX.Project.Extensions.Portal._20_Aem
{
    /// <summary>
    /// The alarm module as the portal docks it: creates the Controller with the hosting project.
    /// </summary>
    public class Extension : ExtensionBase, IDockableExtension
    {
        private Controller _Controller;

        public Extension()
        {
            _ID = "4c1f0b7e-2a6d-4e59-9b3a-7d20a5e1c8f4";
            _Name = "VALTABEX.Project.Extensions.Portal._20_Aem";
        }

        public string Description
        {
            get
            {
                string description = "VALTABEX.Project.Extensions.Portal._20_Aem Extension-Template";
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // Keeps the fixed text when the attribute is missing or its description is empty.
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
                // state is cast with as, so a state that is not an IBCONProject reaches the
                // Controller as null.
                _Controller = new Controller(state as IBCONProject);
                return true;
            }
            return false;
        }

        public bool ReleaseInstance()
        {
            // Dropping the reference is all that release does; Instance returns null until the
            // next LoadInstance.
            _Controller = null;
            return true;
        }

        public bool CanStart()
        {
            // There is no start condition, so LoadInstance always creates a controller.
            return true;
        }
    }
}
