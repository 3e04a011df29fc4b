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
        
        Extensions,

        /// <summary>
        /// Code shared between products
        /// </summary>
        Shared,

        /// <summary>
        /// Helpers for building and tooling
        /// </summary>
        Tooling
    }

    /// <summary>
    /// Marks code as a candidate for sharing in the given category.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true)]
    public sealed class SharingCandidateAttribute : System.Attribute
    {
        public SharingCandidateAttribute(SharingCategory category)
        {
            Category = category;
        }

        public SharingCategory Category { get; private set; }
    }
}
