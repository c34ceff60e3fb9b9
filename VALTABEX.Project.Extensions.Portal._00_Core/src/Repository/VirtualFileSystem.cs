using VALTABEX.Interface;
using VALTABEX.Project.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace VALTABEX.Repository
{
    [Serializable]
    public class VirtualFileSystem : System.Collections.ObjectModel.ObservableCollection<VirtualFile>
    {
        /// <summary>
        /// workspace
        /// </summary>
        public string ContainerFile { get; private set; }

        /// <summary>
        /// verzeichnisstrenner
        /// </summary>
        public string PathSeparator { get; set; }

        /// <summary>
        /// gib an ob jede änderung automatisch gespeichert werden soll
        /// </summary>
        public bool AutoSave { get; set; }

        /// <summary>
        /// erstellt eine virtuelle Repository-Instance aus einer bestehenden container datei
        /// </summary>
        /// <param name="containerFile"></param>
        /// <returns></returns>
        public static VirtualFileSystem CreateFromContainer(string containerFile)
        {
            VirtualFileSystem ret = null;

            if (System.IO.File.Exists(containerFile))
            {
                using (var container = new System.IO.FileStream(containerFile, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    ret = (VirtualFileSystem)formatter.Deserialize(container);
                }
            }
            else
            {
                ret = new VirtualFileSystem();
            }

            ret.initialize(containerFile);
            return ret;
        }

        private void initialize(string containerFile)
        {
            this.ContainerFile = containerFile;
            this.PathSeparator = "/";
            this.AutoSave = true;

            base.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(VirtualFileSystem_CollectionChanged);
        }

        private void VirtualFileSystem_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.SaveToDisk();
        }

        public void SaveToDisk()
        {
            using (var container = new System.IO.FileStream(ContainerFile, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(container, this);
            }
        }

        /// <summary>
        /// fügt dem repository eine neue Datei hinzu
        /// </summary>
        /// <param name="item"></param>
        public new void Add(VirtualFile item)
        {
            if (this.Contains(item))
            {
                throw new ArgumentException("This VirtualFileSystem collection does already contain a VirtualFile instance with FullName = " + item.FullName, "item");
            }

            item.FileSystem = this;
            item.AutoSave = AutoSave;
            base.Add(item);
        }

        /// <summary>
        /// gibt die datei mit dem spezifizierten pfad zurück
        /// </summary>
        /// <param name="fullName">der pfad</param>
        /// <returns></returns>
        public VirtualFile Get(string fullName)
        {
            return this.Where((virtualFile) => virtualFile.FullName == fullName).First();
        }

        /// <summary>
        /// gibt die datei mit dem spezifizierten pfad zurück
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public VirtualFile this[string fullName]
        {
            get
            {
                return this.Get(fullName);
            }
        }

        /// <summary>
        /// gibt an ob die datei mit dem spezifizierten pfad existiert
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(VirtualFile item)
        {
            return this.Any((virtualFile) => virtualFile.FullName == item.FullName);
        }
        public bool Contains(string fullName)
        {
            return this.Any((virtualFile) => virtualFile.FullName == fullName);
        }

        /// <summary>
        /// entfernt die datei an der spezifizierten stelle
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public bool Remove(string fullName)
        {
            var virtualFile = this.Where((vfile) => vfile.FullName == fullName).FirstOrDefault();
            return base.Remove(virtualFile);
        }

        /// <summary>
        /// ersetzt den inhalt der spezifizierten datei, falls nicht vorhanden, wird eine neue Datei am spezifizierten Pfad angelegt
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="newContent"></param>
        /// <returns>true wenn datei ersetzt, false wenn eine neue Datei angelegt wurde</returns>
        public bool Replace(string fullName, byte[] newContent)
        {
            var ret = false;
            if (this.Contains(fullName))
            {
                this[fullName].Content = newContent;
                ret = true;
            }
            else
            {
                var newFile = new VirtualFile(fullName, newContent);
                this.Add(newFile);
            }

            return ret;
        }
        public bool Replace(VirtualFile newFile)
        {
            return Replace(newFile.FullName, newFile.Content);
        }

        /// <summary>
        /// gibt alle dateien zurück welche den spezifizierten namensteil im Pfad beinhalten
        /// </summary>
        /// <param name="namePart"></param>
        /// <returns></returns>
        public IEnumerable<VirtualFile> Search(string namePart)
        {
            if (!String.IsNullOrEmpty(namePart))
            {
                return this.Where((virtualFile) => virtualFile.FullName.Contains(namePart));
            }
            else
            {
                return this.Items;
            }
        }

        /// <summary>
        /// gibt alle dateien zurück welche sich im spezifizierten Verzeichnis befinden
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public IEnumerable<VirtualFile> ListFiles(string folderPath, bool recursive)
        {
            if (!String.IsNullOrEmpty(folderPath) && !folderPath.EndsWith(this.PathSeparator))
            {
                folderPath += this.PathSeparator;
            }

            var ret = String.IsNullOrEmpty(folderPath) ? this.Items : this.Where((virtualFile) => virtualFile.FullName.StartsWith(folderPath));

            if (!recursive)
            {
                ret = ret.Where((virtualFile) => virtualFile.FullName.IndexOf(PathSeparator, (folderPath ?? String.Empty).Length) == -1);
            }

            return ret;
        }

        /// <summary>
        /// gibt alle verzeichnisse die im spezifizierten verzeichnis existieren zurück
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public IEnumerable<string> ListFolders(string folderPath)
        {
            if (!String.IsNullOrEmpty(folderPath) && !folderPath.EndsWith(this.PathSeparator))
            {
                folderPath += this.PathSeparator;
            }

            var filesInFolder = ListFiles(folderPath, true);
            filesInFolder = filesInFolder.Where((virtualFile) => virtualFile.FullName.IndexOf(PathSeparator, folderPath.Length) != -1);

            var ret = filesInFolder.Select((virtualFile) =>
            {
                var indexOfNextUp = virtualFile.FullName.IndexOf(PathSeparator, folderPath.Length) - folderPath.Length;
                return virtualFile.FullName.Substring(folderPath.Length, indexOfNextUp);
            }).Distinct();

            return ret;
        }
    }
}
