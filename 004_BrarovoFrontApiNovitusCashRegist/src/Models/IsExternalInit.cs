namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets the compiler build records (SaleData) for .NET Framework, which lacks this type.
    /// </summary>
    internal static class IsExternalInit
    {
    }
}
