/*
 * Equality comparer for property addresses. Equals matches all four fields, so two distinct
 * instances with the same numbers count as equal. GetHashCode packs the low bits of each field
 * into one int. GetHashCodeSkeet is a separate polynomial hash and is not part of
 * IEqualityComparer.
 */
using System.Collections.Generic;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    public class BACnetPropertyAddressComparer : IEqualityComparer<IBACnetPropertyAddress>
    {
        public bool Equals(IBACnetPropertyAddress x, IBACnetPropertyAddress y)
        {
            // Both arguments are dereferenced, so a null address throws NullReferenceException.
            return x.DeviceInstance == y.DeviceInstance && x.ObjectType == y.ObjectType && x.ObjectInstance == y.ObjectInstance && x.PropertyIdentifier == y.PropertyIdentifier;
        }

        public int GetHashCodeSkeet(IBACnetPropertyAddress obj)
        {
            int hashCode = 23;
            // With all fields zero, the result is 23 * 31^4 = 21240983.
            hashCode = hashCode * 31 + obj.DeviceInstance;
            hashCode = hashCode * 31 + ((int)obj.ObjectType);
            hashCode = hashCode * 31 + obj.ObjectInstance;
            hashCode = hashCode * 31 + ((int)obj.PropertyIdentifier);
            return hashCode;
        }

        public int GetHashCode(IBACnetPropertyAddress obj)
        {
            // 从左导到右的11位用于存储DeviceInstance
            // 从左导到右的5位用于存储obj.ObjectType
            // 从左导到右的8位用于存储obj.ObjectInstance
            // 从左导到右的8位用于存储obj.PropertyIdentifier
            int res = (obj.DeviceInstance & 0x7FF) << (5 + 8 + 8);

            // Here + binds tighter than <<, so the shift is 16. Example: device 5, type 2,
            // instance 1, property 85 gives 10485760 + 131072 + 256 + 85 = 10617173.
            res |= ((int)obj.ObjectType & 0x1F) << 8 + 8;

            res |= ((obj.ObjectInstance & 0xFF) << 8);
            res |= ((int)obj.PropertyIdentifier) & 0xFF;

            return res;
        }
    }
}
