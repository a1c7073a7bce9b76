using System.Collections.Generic;

namespace DependencyAnalysis.DataModel {
    /// <summary>
    /// Picks the map of a model that holds the descriptors of type T.
    /// </summary>
    public static class DependencyModelConverter {
        public static IDictionary<IDescriptor, ISet<DependencyDescriptor>> GetDependencyStructureIn<T>(IDependencyModel model) where T : IDescriptor {
            return DependencyModel.GetDependencyStructureIn<T>(model);
        }

        public static IDictionary<IDescriptor, ISet<DependencyDescriptor>> GetDependencyStructureOut<T>(IDependencyModel model) where T : IDescriptor {
            return DependencyModel.GetDependencyStructureOut<T>(model);
        }
    }
}
