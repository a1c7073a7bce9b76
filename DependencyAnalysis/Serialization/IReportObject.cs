/*
 * Contract for report objects: each carries a name and a type name.
 */
namespace DependencyAnalysis.Serialization {
    public interface IReportObject {
        string Name { get; set; }
        string TypeName { get; set; }
    }
}
