using System;

namespace VALTABEX.Interface.Static.Filters
{
    /// <summary>
    /// Indicates which mathematical oprator is used.
    /// </summary>
    [Flags]
    public enum Operators
    {
        /// <summary>
        /// Indicator for an undefined filter operator
        /// </summary>
        Empty = 0x0000, // Denotes empty operator or in cases where filter indicator specific for filter type
        /// <summary>
        /// Indicates a "contains" filter type where the compared string must contain the filter criterion within it.
        /// </summary>
        Contains = 0x0001, // The string being compared contains the value 
        /// <summary>
        /// Indicates the operator for the "equality filter, in which two string must be equal in order for the expression to
        /// produce a true condition.
        /// </summary>
        EqualsTo = 0x0002, // The string being compared equals to the value
        /// <summary>
        /// Indicates the operator for the "beginswith" filter, which checks if a given string begins with another string.
        /// </summary>
        BeginsWith = 0x0004, // The string being compared begins with the value
        /// <summary>
        /// Indicates the operator for the "endswith" filter, which checks if a given string ends with another string.
        /// </summary>
        EndsWidth = 0x0008, // The string being compared ends with the value
        /// <summary>
        /// Indicates the operator for the "less than" filter, which checks if a given string is less than another string.
        /// </summary>
        LessThan = 0x0010, // The string value being compared is less than the value
        /// <summary>
        /// Indicates the operator for the "greater than" filter, which checks if a given string is greater thanq another string.
        /// </summary>
        GreaterThan = 0x0020, // The string value being compared is greater than the value
        /// <summary>
        /// Reverses the interpretation of a match by one of the above expressions. A "Not" before a "contains" means "does not
        /// contain", etc.
        /// </summary>
        Not = 0x0040, // Applies to any of the above ralational operators to denote the "not" condition
        /// <summary>
        /// 0x200 is 512; bits 0x80 and 0x100 stay unused. Because this is a flags enum, Not
        /// combines with another operator. For example, Not | Contains = 0x40 | 0x01 = 0x41 means
        /// "does not contain", and Not | ContainsIgnoreCase = 0x240. Empty is 0, so HasFlag(Empty)
        /// is true for every value; test for it with equality.
        /// </summary>
        ContainsIgnoreCase = 0x200 // Relational contains case insensitive
    }
}
