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
    }
}
