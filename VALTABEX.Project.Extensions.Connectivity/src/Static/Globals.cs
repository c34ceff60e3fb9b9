using VALTABEX.Project.Extensions.Connectivity.Interfaces;
using System;
using System.Security.Cryptography.X509Certificates;

namespace VALTABEX.Project.Extensions.Connectivity.Static
{
    /// <summary>
    /// Global stuff that doesn't conveniently fit into any other classes.
    /// </summary>
    public static class Globals
    {

        #region Fields (static)

        /// <summary>
        /// Backing store for the controller the project's interaction is limited to.
        /// </summary>
        private static IController _Controller;

        #endregion Fields (static)

        #region Constructor

        /// <summary>
        /// Static constructor to avoid race conditions.
        /// </summary>
        static Globals()
        {
            // The static constructor runs once before any member of Globals is used, so readers
            // never see null before the first assignment. The setter does not check for null, so a
            // caller can still replace the controller with null.
            Controller = new DummyController();
        }

        #endregion Constructor

        #region Properties (static)

        /// <summary>
        /// The instance handling connections, retrieving, consistency and management.
        /// </summary>
        public static IController Controller { get { return _Controller; } set { _Controller = value; } }

        #endregion Properties (static)

    }

    /// <summary>
    /// Concrete implementation not handling any events or implementing any methods.
    /// </summary>
    public class DummyController : IController
    {

        /// <summary>
        /// Rudimentary backing store for IsStopping
        /// </summary>
        private Boolean isStopping = false;

        /// <summary>
        /// The run-time indication whether we are expected to live or not.
        /// </summary>
        public Boolean IsStopping { get { return isStopping; } private set { isStopping = value; } }

    }

}
