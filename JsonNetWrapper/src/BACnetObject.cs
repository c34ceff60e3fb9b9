/*
 * Represents a BACnet object by its tag and an array of property values.
 * MapToRequiredPropertyValues reorders and trims that array so it lines up with a given list of
 * required property identifiers. PropertyValues is null after either constructor until a caller
 * assigns it.
 */
using System;
using System.Linq;
using VALTABEX.Project.Extensions.Connectivity;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetObject : Identity
    {
        #region Public Members

        private string _tag;
        private BACnetPropertyValue[] _bacnetObjectPropertyValues;

        #endregion

        #region Constructors

        public BACnetObject()
        {
            this.Tag = String.Empty;
        }

        public BACnetObject(string tag)
        {
            this.Tag = tag;
        }
        #endregion

        #region Underlying Data Accessors

        public string Tag
        {
            get
            {
                return this._tag;
            }
            set
            {
                this._tag = value;
            }
        }


        public BACnetPropertyValue[] PropertyValues
        {
            get
            {
                return this._bacnetObjectPropertyValues;
            }
            set
            {
                this._bacnetObjectPropertyValues = value;
            }
        }


        /// <summary>
        /// Some BACnetObjects have an array of required property identifiers as defined in the BACnet Protocol.
        /// For these objects, the array size must validate the array of the BACnetObject's property values.
        /// </summary>
        /// <param name="requiredProperties"></param>
        public void MapToRequiredPropertyValues(BACnetPropertyIdentifier[] requiredProperties)
        {
            if (requiredProperties.IsNullOrEmpty())
                return;

            // The result is sized to the required list, not to the current values, so its slot i
            // always corresponds to requiredProperties[i].
            var bacnetPropertyValues = new BACnetPropertyValue[requiredProperties.Length];

            for (int i = 0; i < bacnetPropertyValues.Length; i++)
            {
                // Takes the first value whose identifier matches. A required property with no
                // match leaves a null slot, and values not in the required list are dropped; for
                // example, required [A, B] over values [B, C] yields [null, B]. PropertyValues
                // must be non-null at this point, since Where is called on it.
                bacnetPropertyValues[i] = this.PropertyValues.Where(p => p.PropertyIdentifier == requiredProperties[i]).FirstOrDefault();
            }

            this.PropertyValues = bacnetPropertyValues;
        }

        #endregion
    }
}
