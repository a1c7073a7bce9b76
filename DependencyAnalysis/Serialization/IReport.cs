/*
 * Contract for a report that holds a Setup and builds report objects.
 */
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Serialization {
    public interface IReport {
        Setup Setup { get; set; }
        IReportObject FetchReport<T>() where T : IReportObject, new();
    }
}
