/*
 * Abstract serializable base for BACnet items that holds an address, name, tag, description, cache
 * kind and validation flag. The fields are saved to and restored from named entries through
 * ISerializable. Two items compare equal by their inherited ID, and a hash is taken from that same
 * ID. The tag addressing scheme is static, so every instance shares it, and it is not part of the
 * serialized data.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Serialization;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    [Serializable]
    public abstract class SimpleBACnetBase : Identity, IEqualityComparer, ISerializable
    {
        private string _Name;
        /// <summary>
        /// Static field shared by all instances; GetObjectData does not write it.
        /// </summary>
        private static BACnetTagAddressingSchemes _TagAddressingScheme;
        private string _Address;
        private string _Tag;
        private string _Description;
        private bool _IsValidated;
        protected readonly object LockHandle = new object();
        private CacheItemKind _Kind = CacheItemKind.Physical;

        public SimpleBACnetBase()
        {
            // Strings start empty rather than null, and a new item counts as validated.
            Address = string.Empty; Name = string.Empty; Tag = string.Empty; Description = string.Empty;
            IsValidated = true;
        }

        internal SimpleBACnetBase(SerializationInfo info, StreamingContext context)
        {
            // Any failed read is logged as a warning and then swallowed. Properties read before
            // the failure keep their loaded values, and the rest keep their defaults.
            try
            {
                Address = (string)info.GetValue("Address", typeof(string));
                Name = (string)info.GetValue("Name", typeof(string));
                Tag = (string)info.GetValue("Tag", typeof(string));
                Description = (string)info.GetValue("Description", typeof(string));
                Kind = (CacheItemKind)info.GetValue("Kind", typeof(CacheItemKind));
                IsValidated = (bool)info.GetValue("IsValidated", typeof(bool));
            }
            catch (Exception x)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + x.Message, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// The entry names written here must match the ones the deserializing constructor reads.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Address", Address);
            info.AddValue("Name", Name);
            info.AddValue("Tag", Tag);
            info.AddValue("Description", Description);
            info.AddValue("Kind", Kind);
            info.AddValue("IsValidated", IsValidated);
        }

        public static BACnetTagAddressingSchemes TagAddressingScheme { get => _TagAddressingScheme; set => _TagAddressingScheme = value; }
        public string Address { get => _Address; set => _Address = value; }
        /// <summary>
        /// Only a single trailing space is swapped for an ellipsis, so "Pump " becomes "Pump…" and
        /// "Pump  " becomes "Pump …".
        /// </summary>
        public string Name { get => _Name; set => _Name = value.EndsWith(" ") ? value.Substring(0, value.Length - 1) + "…" : value; }
        public string Tag { get => _Tag; set => _Tag = value; }
        public string Description { get => _Description; internal set => _Description = value; }
        /// <summary>
        /// Once Kind is ValtabexSpecific, later assignments are ignored, including the one made
        /// while loading.
        /// </summary>
        public CacheItemKind Kind { get => _Kind; internal set { if (_Kind != CacheItemKind.ValtabexSpecific) { _Kind = value; } } }
        public bool IsValidated { get => _IsValidated; internal set => _IsValidated = value; }


        public bool Equals(object x, object y)
        {
            var left = x as SimpleBACnetBase; var right = y as SimpleBACnetBase;
            // Two nulls, or any object that is not a SimpleBACnetBase, never compare equal.
            return left != null && right != null && left.ID == right.ID;
        }

        public int GetHashCode(object obj)
        {
            var item = obj as SimpleBACnetBase;
            if (item == null)
            {
                return base.GetHashCode();
            }
            object id = item.ID;
            // A null ID hashes to 0, which keeps this hash consistent with Equals for items.
            return id == null ? 0 : id.GetHashCode();
        }

        public override string ToString()
        {
            return Tag;
        }
    }
}
