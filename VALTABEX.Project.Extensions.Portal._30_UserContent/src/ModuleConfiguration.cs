using VALTABEX.Project.Extensions.Portal.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALTABEX.Project.Extensions.Portal._30_UserContent
{
    /// <summary>
    /// Serialisiert und Deserialisiert Informationen fürs Users.
    /// </summary>
    public class ModuleConfiguration : AbstractModuleConfiguration
    {
        #region All Properties
        /// <summary>
        /// Die UserContents des Nutzers.
        /// </summary>
        public List<UserContent> userContent { get; set; }
        #endregion
        /// <summary>
        /// Setzt Modulname und Einstiegspunkt und legt eine leere Liste von UserContents an.
        /// </summary>
        public ModuleConfiguration()
        {
            // These defaults equal the strings in GetAvailableModules, and the Controller
            // overwrites them after loading anyway.
            moduleName = "VALTABEX.Project.Extensions.Portal.UserContent";
            entryPoint = "de.norretor.userContent.Module";
            userContent = new List<UserContent>();
        }
        /// <summary>
        /// Wird benutzt wenn User im WebFrontend seine UserContents ändert.
        /// </summary>
        /// <param name="userContent">Alle nötigen UserContents</param>
        public void SetUserContent(UserContent[] userContent)
        {
            // The array is copied into a new list, so later changes to the array are not seen
            // here. A null array makes the List constructor throw.
            this.userContent = new List<UserContent>(userContent);
        }
        /// <summary>
        /// Gibt alle Usercontents als Array zurück.
        /// </summary>
        /// <returns>Alle UserContents in einem Array.</returns>
        public UserContent[] GetUserConfigAsArray()
        {
            // The caller gets a copy, so changing the array does not alter the stored list.
            return this.userContent.ToArray();
        }
    }
    /// <summary>
    /// There is no parameterless constructor, and the constructor leaves icon null.
    /// </summary>
    public class UserContent
    {
        public UserContent(string text, string type, string url)
        {
            this.text = text;
            this.type = type;
            this.url = url;
        }
        /// <summary>
        /// Wird zum Navigieren im WebFrontend benötigt.
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// Wird benötigt um dem WebFrontend den passenden Workflow zu geben.
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// Enthält die Internetseite welche geladen werden soll.
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// Wird nicht im WebFrontend benutzt, eindeutige Grafiken sind nicht nötig.
        /// </summary>
        public string icon { get; set; }
    }
}
