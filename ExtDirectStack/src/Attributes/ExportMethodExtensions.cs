namespace ExtDirectStack.Attributes
{
    /// <summary>
    /// Registers an instance's exported methods in the call form instance.ScanForMethods(), which
    /// returns the instance.
    /// </summary>
    public static class ExportMethodExtensions
    {
        public static T ScanForMethods<T>( this T targetInstance )
        {
            return ExportMethodAttribute.ScanForMethods<T>( targetInstance );
        }
    }
}
