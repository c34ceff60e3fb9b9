/*
 * Orders a sequence by a list of Sorter entries, reading each entry's Property from the elements
 * by reflection. The first entry chooses OrderBy or OrderByDescending, and each later entry adds a
 * ThenBy or ThenByDescending to the ordering so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExtDirectStack.ClassExtensions
{
    public static class SorterMethods
    {
        public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> instance, IEnumerable<Sorter> sorters )
        {
            IOrderedEnumerable<T> orderedEnumerable = null;
            IEnumerable<T> result = null;
            // With no sorters the input is returned unchanged. Otherwise the ordering is deferred
            // until the result is enumerated.
            if ( sorters.Count() > 0 )
            {
                foreach ( var mySorter in sorters )
                {
                    // The local copy keeps each key lambda bound to its own sorter.
                    var myIterationSorter = mySorter;
                    if ( myIterationSorter.Direction == Sorter.DIRECTION.DESC )
                        orderedEnumerable = orderedEnumerable == null
                                        ? instance.OrderByDescending( x => x.GetValue<Object>( myIterationSorter.Property ) )
                                        : orderedEnumerable.ThenByDescending( x => x.GetValue<Object>( myIterationSorter.Property ) );
                    else
                        orderedEnumerable = orderedEnumerable == null
                            ? instance.OrderBy( x => x.GetValue<Object>( myIterationSorter.Property ) )
                            : orderedEnumerable.ThenBy( x => x.GetValue<Object>( myIterationSorter.Property ) );
                    
                }
                result = orderedEnumerable;
            } else {
                result = instance;
            }
            return result;
        }
    }
}
