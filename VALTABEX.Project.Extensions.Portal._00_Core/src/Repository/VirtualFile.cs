/*
 * A named file held in memory as bytes with a generated ID, belonging to a VirtualFileSystem;
 * assigning Content while AutoSave is on and a FileSystem is set writes the whole owning file
 * system to its container file.
 */
using System;

namespace VALTABEX.Repository
{
    [Serializable]
    public class VirtualFile
    {
        private byte[] _Content;
        public VirtualFile()
        {
            // Every instance gets a new GUID, so two files with the same FullName still have
            // different IDs.
            this.ID = Guid.NewGuid().ToString();
            this.AutoSave = true;
        }
        public VirtualFile(string fullName) : this()
        {
            this.FullName = fullName;
        }
        /// <summary>
        /// The constructors chain, so this one also gets an ID and AutoSave; FileSystem is still
        /// null here, so setting Content does not save.
        /// </summary>
        public VirtualFile(string fullName, byte[] content) : this(fullName)
        {
            this.Content = content;
        }

        /// <summary>
        /// identifikator
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// ab her verzeichnis dateiname
        /// </summary>
        public string FullName { get; private set; }

        /// <summary>
        /// gibt an ob dateiinhaltsänderung automaitsch gespeichert werden soll
        /// </summary>
        public bool AutoSave { get; set; }

        /// <summary>
        /// repository
        /// </summary>
        public VirtualFileSystem FileSystem { get; set; } 

        /// <summary>
        /// dateiinhalt
        /// </summary>
        public byte[] Content
        {
            get
            {
                return _Content;
            }

            set
            {
                this._Content = value;
                // A save serializes the entire container, not just this file, so each content
                // change costs a full rewrite.
                if (this.AutoSave && this.FileSystem != null)
                {
                    this.FileSystem.SaveToDisk();
                }
            }
        }

        public override string ToString()
        {
            // For example "docs/a.txt (<ID>)", with the GUID string in place of <ID>.
            return String.Format("{0} ({1})", this.FullName, this.ID);
        }
    }
}
