/*
 * Builds a two-way map between VALTABEX tags and BACnet tags once, at construction. Each BACnet
 * tag is the last four "|"-separated segments of the VALTABEX tag, followed by "|" and the
 * postfix. The maps are not changed afterwards. Lookups in either direction return null for
 * unknown keys, and the getters hand out copies.
 */
using System.Collections.Generic;
using System.Linq;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Configuration.Data.BACnet;
using VALTABEX.Interface.Static.Filters;
using VALTABEX.Project.Extensions.Portal._00_Core.Helper;
using System;

namespace VALTABEX.Project.Extensions.Portal._60_Visualization.WebHelper
{
    class BacNetTagTranslator
    {
        private Dictionary<string, string> _ValtabexToBacNetTranslation = new Dictionary<string, string>();

        private Dictionary<string, string> _BacNetToValtabexTranslation = new Dictionary<string, string>();

        public BacNetTagTranslator(IEnumerable<string> valtabexTags, string postfix)
        {
            // Speichern der Übersetzung von BACnetIDs zu BCOP-Tags
            this._BacNetToValtabexTranslation = new Dictionary<string, string>(valtabexTags.Count());
            this._ValtabexToBacNetTranslation = new Dictionary<string, string>(valtabexTags.Count());
            // Für alle angegebenen VALTABEX-Tags eine BACnet-ID generieren und mit dem Tag als gemeinsames Element speichern
            string bacNetTag;
            foreach (var tag in valtabexTags)
            {
                // For example, "a|b|c|d|e|f" with postfix "p" gives "c|d|e|f|p". Tags with four or
                // fewer segments are kept whole.
                bacNetTag = TruncateTag(tag) + "|" + postfix;
                // Indexer assignment overwrites existing keys. Two VALTABEX tags that share their
                // last four segments get the same BACnet tag; the forward map keeps both, while
                // the reverse map keeps only the later one.
                this._BacNetToValtabexTranslation[bacNetTag] = tag;
                this._ValtabexToBacNetTranslation[tag] = bacNetTag;
            }
        }

        private string TruncateTag(string valtabexTag)
        {
            // Reversing, taking four and reversing again keeps the last four segments in their
            // original order.
            return string.Join("|", valtabexTag.Split('|').Reverse().Take(4).Reverse());
        }
        
        /// <summary>
        /// Gibt eine Kopie der Übersetzungen von VALTABEX-Tags zu BACnet-Tags zurück.
        /// </summary>
        public IReadOnlyDictionary<string, string> GetAllValtabexToBacNetTranslations()
        {
            return new Dictionary<string, string>(this._ValtabexToBacNetTranslation);
        }

        /// <summary>
        /// Gibt eine Kopie der Übersetzungen von BACnet-Tags zu VALTABEX-Tags zurück.
        /// </summary>
        public IReadOnlyDictionary<string, string> GetAllBacNetToValtabexTranslations()
        {
            return new Dictionary<string, string>(this._BacNetToValtabexTranslation);
        }

        /// <summary>
        /// Übersetzt einen VALTABEX Tag in einen vom Treiber erkannten BACnet Tag.
        /// </summary>
        public string TranslateToBacNetTag(string valtabexTag)
        {
            string bacNetTag = null;

            // Returns null rather than throwing when the tag was not part of the constructor
            // input.
            if (this._ValtabexToBacNetTranslation.ContainsKey(valtabexTag))
            {
                bacNetTag = this._ValtabexToBacNetTranslation[valtabexTag];
            }

            return bacNetTag;
        }

        public string TranslateToValtabexTag(string bacNetTag)
        {
            string valtabexTag = null;

            if (this._BacNetToValtabexTranslation.ContainsKey(bacNetTag))
            {
                valtabexTag = this._BacNetToValtabexTranslation[bacNetTag];
            }

            return valtabexTag;
        }
        
        public string[] BacNetTags { get { return this._BacNetToValtabexTranslation.Keys.ToArray(); } }
        /// <summary>
        /// Built from the reverse map, so a VALTABEX tag lost in a BACnet-tag collision is missing
        /// here, although TranslateToBacNetTag still finds it.
        /// </summary>
        public string[] ValtabexTags { get { return this._BacNetToValtabexTranslation.Values.ToArray(); } }
    }
}
