namespace VALTABEX.Interface.Static.Filters
{
    /// <summary>
    /// Indicates the expression link type when two or more condition expressions are joined.
    /// </summary>
    public enum LinkTypes
    {
        /// <summary>
        /// In case of OR expression link type, only one condition expression needs to be true for the object to be matched by the combined, joint expression.
        /// </summary>
        Or = 1,

        /// <summary>
        /// In case of AND expression link type, all condition expressions need to be true for the object to be matched by the combined, joint expression.
        /// </summary>
        And = 2
    }
}
