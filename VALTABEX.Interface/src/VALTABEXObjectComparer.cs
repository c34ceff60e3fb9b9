using System;
using System.Collections.Generic;

namespace VALTABEX.Interface
{
	public class VALTABEXObjectComparer : IEqualityComparer<IBCONObject>
	{
		public bool Equals(IBCONObject a, IBCONObject b)
		{
			// Check whether the compared objects reference the same data. 
			if (Object.ReferenceEquals(a, b)) return true;

			// Check whether any of the compared objects is null. 
			if (Object.ReferenceEquals(a, null) || Object.ReferenceEquals(b, null)) return false;

			//Check whether the objects' IDs are equal. 
			return a.ID == b.ID;
		}

		public int GetHashCode(IBCONObject obj)
		{
			//Check whether the object is null 
			if (Object.ReferenceEquals(obj, null)) return 0;

			//Get hash code for the ID field. 
			return obj.ID.GetHashCode();
		}
	}
}
