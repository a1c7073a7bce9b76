namespace DependencyAnalysis.DataModel
{
    /// <summary>
    /// Descriptors serve as dictionary keys in the dependency model, so their equality decides
    /// which entries merge.
    /// </summary>
    public interface IDescriptor
    {
        string Identifier { get; }
        string FullName { get; }

        /// <summary>
        /// The descriptor one level up: member to type, type to submodule, submodule to module;
        /// null for modules and dependencies.
        /// </summary>
        IDescriptor Parent { get; }
    }
}
