/*
 * Wraps the snapshot web server controller as a loadable extension. LoadInstance creates a single
 * Controller on first use and Instance hands it to the host. ReleaseInstance stops it and drops
 * the reference only when the stop succeeds. Loading does not start the server; the host calls
 * Start on the instance.
 */
using System;

using VALTABEX.Interface.Project.Extensions;

namespace VALTABEX.Project.Extensions.LvWebserverReplacement
{
    public class Extension : ExtensionBase, IBCONExtension
    {
        #region Private Fields

        private Controller _LvWebserverReplacement;

        #endregion Private Fields

        #region Construction

        /// <summary>
        /// Konstruktor
        /// </summary>
        public Extension()
        {
            _ID = "A5060508-004F-4537-AA59-FA6926928CFE";
            _Name = "LabVIEW web server replacement";
        }

        #endregion Construction

        #region IBCONExtension Members

        #region Properties

        /// <summary>
        /// Beschreibung der Erweiterung.
        /// </summary>
        public string Description
        {
            get { return "Webserver zum Abruf von VI-Snapshots ..."; }
        }

        /// <summary>
        /// Gibt die geladene Erweiterung zurück
        /// </summary>
        public object Instance
        {
            // Null until LoadInstance runs, and null again after a successful ReleaseInstance.
            get { return _LvWebserverReplacement; }
        }

        #endregion Properties

        /// <summary>
        /// Lädt die Erweiterung
        /// </summary>
        /// <returns>Ergebnis des Ladevorgangs.</returns>
        public bool LoadInstance()
        {
            var currentDomain = AppDomain.CurrentDomain;
            currentDomain.GetAssemblies();

            // Repeated loads reuse the existing controller, so its event subscribers and any
            // running server are kept.
            if (_LvWebserverReplacement == null)
            {
                _LvWebserverReplacement = new Controller();
            }
            return true;
        }

        /// <summary>
        /// Lädt die Erweiterung
        /// </summary>
        /// <param name="State">The state.</param>
        /// <returns>Ergebnis des Ladevorgangs.</returns>
        public bool LoadInstance(object State)
        {
            // The state argument is ignored, so both overloads behave the same.
            return LoadInstance();
        }

        /// <summary>
        /// Entlädt die Erweiterung
        /// </summary>
        /// <returns>Ergebnis des Entladevorgangs.</returns>
        public bool ReleaseInstance()
        {
            if (_LvWebserverReplacement != null)
            {
                var returnValue = _LvWebserverReplacement.Stop();
                // The field is cleared only when the stop succeeds; on failure the controller is
                // kept and a later release can retry. A controller that was never started fails
                // its stop and is kept.
                if (returnValue)
                {
                    _LvWebserverReplacement = null;
                }
                return returnValue;
            }
            // With nothing loaded, releasing counts as success.
            return true;
        }

        #endregion IBCONExtension Members
    }
}
