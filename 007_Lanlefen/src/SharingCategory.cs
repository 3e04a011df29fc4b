namespace Lanlefen
{
    /// <summary>
    /// Categories of shared code.
    /// </summary>
    public enum SharingCategory
    {
        WpfControls,
        
        /// <summary>
        /// Stateless data structures
        /// </summary>
        Data,
        
        XamlResourceDictionaries,
        
        /// <summary>
        /// Units which don't occur in .NET
        /// </summary>
        Units,
        
        NetworkUtils,
        
        Extensions
    }
}
