/*
 * Concrete Metrics subclass that only passes the dependency model to the base constructor.
 */
using System.Reflection.Emit;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Internal
{
    public class MetricsImplementation: Metrics
    {
        public MetricsImplementation(IDependencyModel model) : base(model) { }
    }
}
