/*
 * Describes one sort order as a property name and a direction. The default constructor gives an
 * empty name and ascending order.
 */
using System;

namespace ExtDirectStack
{
    public class Sorter
    {
        public String Property { get; set; }
        public DIRECTION Direction { get; set; }
        public enum DIRECTION { ASC, DESC };

        public Sorter()
        {
            Property = "";
            Direction = DIRECTION.ASC;
        }

        /// <summary>
        /// When only a property is given, the direction defaults to ASC.
        /// </summary>
        public Sorter(String property)
            : this(property, DIRECTION.ASC)
        {
        }

        public Sorter(String property, DIRECTION direction)
        {
            Property = property;
            Direction = direction;
        }
    }
}
