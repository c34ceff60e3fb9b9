/*
 * An equality comparer that calls two strings equal when the first contains the second, using
 * invariant-culture rules and optionally ignoring case.
 */
using System;
using System.Collections.Generic;

namespace ExtDirectStack.Comparer
{
    public class StringContainsComparer
        : IEqualityComparer<string>
    {
       private StringComparison _ComparsionMode;
       public StringContainsComparer( bool ignoreCase )
       {
           this._ComparsionMode = ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
       }
        
        /// <summary>
        /// The test is not symmetric: Equals("Hello", "ell") is true, but Equals("ell", "Hello") is
        /// false.
        /// </summary>
        public bool Equals( string x, string y )
        {
            if(x==null && y==null)
                return true;
            return ( x.IndexOf( y, this._ComparsionMode ) == -1 ? false : true );
        }

        public int GetHashCode( string obj )
        {
            if ( obj == null )
                return 0;
            return obj.GetHashCode();
        }
        
        /// <summary>
        /// Runs the same containment test as Equals, with the case mode chosen per call.
        /// </summary>
        public static bool Compare( string x, string y, bool ignoreCase )
        {
            if ( x == null && y == null )
                return true;
            return ( x.IndexOf( y, ignoreCase? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture ) == -1 ? false : true );
        }
    }
}
