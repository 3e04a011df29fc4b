using System;

namespace AssemblyCommons
{
    /// <summary>
    /// The source control commit an assembly was built from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyCommitHashAttribute : Attribute
    {
        public AssemblyCommitHashAttribute(string commitHash)
        {
            CommitHash = commitHash;
        }

        public string CommitHash { get; private set; }
    }
}
