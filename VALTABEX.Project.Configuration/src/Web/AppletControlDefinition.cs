using System;
using Newtonsoft.Json;

namespace VALTABEX.Project.Configuration.Web
{
    /// <summary>
    /// Public fields rather than properties; Json.NET serializes them by their names, so renaming a
    /// field changes the JSON keys and breaks stored definitions.
    /// </summary>
    [Serializable]
    public class AppletControlDefinition
    {
        /// <summary>
        /// String fields start empty, not null, so a default instance serializes without nulls.
        /// </summary>
        public string ID = string.Empty;
        public string Name = string.Empty;
        public string Unit = string.Empty;

        /// <summary>
        ///  aktiv
        /// </summary>
        public bool Active = false;

        /// <summary>
        ///  Typ
        /// </summary>
        public int Type = 0;

        /// <summary>
        ///  MinWert
        /// </summary>
        public double ValueMin = 0.0;

        /// <summary>
        ///  Schrittweite
        /// </summary>
        public double StepWith = 0.0;

        /// <summary>
        ///  MaxWert
        /// </summary>
        public double ValueMax = 0.0;

        /// <summary>
        ///  Taster
        /// </summary>
        public bool Operated = false;

        /// <summary>
        ///  SendeWert
        /// </summary>
        public string ValueSend = string.Empty;

        /// <summary>
        ///  Schatlerauresse
        /// </summary>
        public string SwitchAddress = string.Empty;

        /// <summary>
        ///  Text
        /// </summary>
        public string Text = string.Empty;

        /// <summary>
        ///  Optionen
        /// </summary>
        public string Options = string.Empty;

        /// <summary>
        ///  Bilder
        /// </summary>
        public string Images = string.Empty;

        /// <summary>
        ///  Symbole
        /// </summary>
        public string ImageURL = string.Empty;

        /// <summary>
        ///  Hauptordner
        /// </summary>
        public string MainFolder = string.Empty;

        /// <summary>
        ///  Unterordner
        /// </summary>
        public string SubFolder = string.Empty;

        /// <summary>
        ///  Aufmerksamkeit
        /// </summary>
        public bool Attention = false;

        /// <summary>
        ///  Status-Abfragerate (RefreshRate)
        /// </summary>
        public int RefreshRate = 0;

        /// <summary>
        ///  HauptordnerSymbol (MainFolderIcon)
        /// </summary>
        public int MainFolderIcon = 0;


        /// <summary>
        /// Null or empty input yields a fresh instance with every field at its declared default, so
        /// callers never receive null for that case. Any other string goes to Json.NET, where the
        /// literal "null" still returns null and malformed text throws.
        /// </summary>
        public static AppletControlDefinition CreateFromJsonString(string JsonString)
        {
            return string.IsNullOrEmpty(JsonString) ?
                new AppletControlDefinition() :
                JsonConvert.DeserializeObject<AppletControlDefinition>(JsonString);
        }

        /// <summary>
        /// Writes every public field, including defaults, so the output round-trips through
        /// CreateFromJsonString.
        /// </summary>
        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
