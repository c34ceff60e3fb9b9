/*
 * Stores objects as one binary-serialized file each in a folder and reads them back by ID.
 * filePath turns an ID into the file name that Save, Load and Delete all use, so the three agree
 * only while FolderLocation, FileNameBase and FileExtension stay unchanged between calls.
 * UseCompression applies on both sides: files are gzipped on save and unzipped on load, and a file
 * written under the other setting fails to load. The folder's own settings travel through
 * GetObjectData and the serialization constructor.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using VALTABEX.Interface;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.DataHandling
{
    /// <summary>
    /// Keeps items in a folder, one file per item named FileNameBase_ID.FileExtension, each
    /// holding what the item's own serialization writes.
    /// </summary>
    [Serializable]
    public class DataFolder<T> : IDataFolder<T> where T : IBCONObject
    {
        private string _ID = Guid.NewGuid().ToString();
        private bool _MaintainBackups;
        private string _FolderLocation = string.Empty;
        private string _FileNameBase = string.Empty;
        private string _FileExtension = string.Empty;
        private bool _UseCompression;
        private string _CompressionMethod = "GZip";
        /// <summary>
        /// The ratio of compressed to uncompressed size from the last compressed save; it starts at
        /// 1, and uncompressed saves leave it unchanged.
        /// </summary>
        private double _CompressionRatio = 1;

        public DataFolder()
        {
        }

        /// <summary>
        /// Reads every key that GetObjectData writes, by the same names; a key missing from the
        /// data makes deserialization throw.
        /// </summary>
        protected DataFolder(SerializationInfo FieldData, StreamingContext Context)
        {
            _ID = FieldData.GetString("_ID");
            _MaintainBackups = FieldData.GetBoolean("_MaintainBackups");
            _FolderLocation = FieldData.GetString("_FolderLocation");
            _FileNameBase = FieldData.GetString("_FileNameBase");
            _FileExtension = FieldData.GetString("_FileExtension");
            _UseCompression = FieldData.GetBoolean("_UseCompression");
            _CompressionMethod = FieldData.GetString("_CompressionMethod");
            _CompressionRatio = FieldData.GetDouble("_CompressionRatio");
        }

        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            FieldData.AddValue("_ID", _ID);
            FieldData.AddValue("_MaintainBackups", _MaintainBackups);
            FieldData.AddValue("_FolderLocation", _FolderLocation);
            FieldData.AddValue("_FileNameBase", _FileNameBase);
            FieldData.AddValue("_FileExtension", _FileExtension);
            FieldData.AddValue("_UseCompression", _UseCompression);
            FieldData.AddValue("_CompressionMethod", _CompressionMethod);
            FieldData.AddValue("_CompressionRatio", _CompressionRatio);
        }

        public string ID { get { return _ID; } }
        public bool MaintainBackups { get { return _MaintainBackups; } set { _MaintainBackups = value; } }
        public string FolderLocation { get { return _FolderLocation; } set { _FolderLocation = value; } }
        public string FileNameBase { get { return _FileNameBase; } set { _FileNameBase = value; } }
        public string FileExtension { get { return _FileExtension; } set { _FileExtension = value; } }
        public bool UseCompression { get { return _UseCompression; } set { _UseCompression = value; } }
        public string CompressionMethod { get { return _CompressionMethod; } set { _CompressionMethod = value; } }
        public double CompressionRatio { get { return _CompressionRatio; } set { _CompressionRatio = value; } }

        /// <summary>
        /// Example: folder "data", base "Ext", extension "cfg" and ID "abc" give
        /// "data\Ext_abc.cfg", with the platform's own separator.
        /// </summary>
        private string filePath(string ItemIdentifier)
        {
            return Path.Combine(_FolderLocation, _FileNameBase + "_" + ItemIdentifier + "." + _FileExtension);
        }

        /// <summary>
        /// Writes the item to its file; an existing file is only replaced with Overwrite, and kept
        /// as .bak first when backups are maintained.
        /// </summary>
        public bool Save(T ItemToSave, bool Overwrite)
        {
            try
            {
                string FilePath = filePath(ItemToSave.ID);
                if (File.Exists(FilePath))
                {
                    if (!Overwrite) return false;
                    // The backup overwrites any earlier .bak, so only the previous version is
                    // kept.
                    if (_MaintainBackups) File.Copy(FilePath, FilePath + ".bak", true);
                }
                MemoryStream Data = new MemoryStream();
                // Serializing into memory first means a failing serialization throws before
                // File.Create truncates the existing file.
                new BinaryFormatter(null, new StreamingContext(StreamingContextStates.File)).Serialize(Data, ItemToSave);
                using (FileStream Target = File.Create(FilePath))
                {
                    if (_UseCompression)
                    {
                        // leaveOpen is true, so Target stays usable after the gzip stream is
                        // disposed, which flushes it; Target's Length is then the full compressed
                        // size.
                        using (GZipStream Compressed = new GZipStream(Target, CompressionMode.Compress, true))
                            Data.WriteTo(Compressed);
                        // Example: 1000 serialized bytes written as 250 bytes give 0.25. An empty
                        // serialization keeps the ratio at 1 instead of dividing by zero.
                        _CompressionRatio = Data.Length == 0 ? 1 : (double)Target.Length / Data.Length;
                    }
                    else Data.WriteTo(Target);
                }
                return true;
            }
            catch (Exception Ex)
            {
                // Input/output and serialization failures are logged and reported as false rather
                // than thrown.
                DebugEngine.CreateLogEntry("Error while saving " + ItemToSave.ID + " to " + _FolderLocation + ": " + Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        public bool Save(T ItemToSave)
        {
            return Save(ItemToSave, true);
        }

        public bool[] Save(T[] ItemsToSave, bool Overwrite)
        {
            // Gives one result per item, in input order; a failure on one item does not stop the
            // rest.
            return ItemsToSave.Select(Item => Save(Item, Overwrite)).ToArray();
        }

        public bool[] Save(T[] ItemsToSave)
        {
            return Save(ItemsToSave, true);
        }

        /// <summary>
        /// Reads an item from its file; default when there is none or it cannot be read.
        /// </summary>
        public T Load(string ItemIdentifier)
        {
            string FilePath = filePath(ItemIdentifier);
            if (!File.Exists(FilePath)) return default(T);
            try
            {
                using (Stream Source = File.OpenRead(FilePath))
                using (Stream Data = _UseCompression ? new GZipStream(Source, CompressionMode.Decompress) : Source)
                    return (T)new BinaryFormatter(null, new StreamingContext(StreamingContextStates.File)).Deserialize(Data);
            }
            catch (Exception Ex)
            {
                DebugEngine.CreateLogEntry("Error while loading " + FilePath + ": " + Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                return default(T);
            }
        }

        public T[] Load(string[] ItemIdentifiers)
        {
            return ItemIdentifiers.Select(Load).ToArray();
        }

        public T[] Load()
        {
            string Prefix = _FileNameBase + "_";
            // Takes the ID from the file name: "Ext_abc.cfg" loses its extension to become
            // "Ext_abc", then loses the prefix "Ext_" to become "abc". Files that fail to load are
            // left out, so the result can be shorter than the file list.
            return Directory.GetFiles(_FolderLocation, Prefix + "*." + _FileExtension)
                .Select(FilePath => Path.GetFileNameWithoutExtension(FilePath).Substring(Prefix.Length))
                .Select(Load).Where(Item => Item != null).ToArray();
        }

        public bool Delete(string ItemIdentifier)
        {
            string FilePath = filePath(ItemIdentifier);
            if (!File.Exists(FilePath)) return false;
            // Deletes only the item's own file; a .bak copy next to it stays.
            File.Delete(FilePath);
            return true;
        }

        public bool[] Delete(string[] ItemIdentifiers)
        {
            return ItemIdentifiers.Select(Delete).ToArray();
        }
    }
}
