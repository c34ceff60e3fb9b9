using System;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Extensions;

namespace VALTABEX.Project.Extensions
{
    /// <summary>
    /// Base of every extension class: name, active flag, edit state, storage, and the loading of
    /// its instance when the hosting project starts and its release before the project stops.
    /// </summary>
    public abstract class ExtensionBase : ExtensionCore, IExtensionBase
    {
        #region Private Members
            protected string _Name = String.Empty;
            protected bool _Active = true;
            protected IExtensionEditState _EditState = new ExtensionEditState();
            protected int _Usage;
            protected IStorageCollection _Storage = new StorageCollection();
            protected Exception _LastException;
        #endregion
        #region Interface IExtensionBase
            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }
            public bool Active
            {
                get { return _Active; }
                set { _Active = value; }
            }
            public IExtensionEditState EditState
            {
                get { return _EditState; }
                set { _EditState = value; }
            }
            public int Usage
            {
                get { return _Usage; }
                set { _Usage = value; }
            }
            public IStorageCollection Storage
            {
                get { return _Storage; }
            }
            public Exception LastException
            {
                get { return _LastException; }
            }
            /// <summary>
            /// An active extension loads its instance with the project once the project has
            /// started, unless it is loaded already, and releases it before the project stops.
            /// </summary>
            public virtual void HandleValtabexState(IBCONProject Project, ValtabexState State)
            {
                IBCONExtension Extension = this as IBCONExtension;
                if (Extension == null || !_Active) return;
                try
                {
                    if (State == ValtabexState.AfterProjectStart && Extension.Instance == null)
                        Extension.LoadInstance(Project);
                    else if (State == ValtabexState.BeforeProjectStop && Extension.Instance != null)
                        Extension.ReleaseInstance();
                }
                catch (Exception E)
                {
                    _LastException = E;
                    DebugEngine.CreateLogEntry("Extension " + _Name + " failed at " + State + ": " + E.Message, System.Diagnostics.EventLogEntryType.Error);
                }
            }
        #endregion
        #region Loading
            /// <summary>
            /// Loads the extension without a hosting project.
            /// </summary>
            public bool LoadInstance()
            {
                IBCONExtension Extension = this as IBCONExtension;
                return Extension != null && Extension.LoadInstance(null);
            }
        #endregion
    }
}
