/*
 * A report type that holds a Setup and nothing else.
 */
namespace DependencyAnalysis.Serialization
{
    public class MaintainabilityReport : IReport
    {
        public Setup Setup { get; set; }
    }
}
