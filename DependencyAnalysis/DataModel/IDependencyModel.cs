/*
 * Describes a store of dependency descriptors: Add accepts any descriptor type, and the model
 * exposes dependency sets keyed by descriptor at four granularities (member, type, submodule,
 * module), each in a plain and an Out variant, alongside a cache of decoded method instructions.
 */
using System.Collections.Generic;

namespace DependencyAnalysis.DataModel
{
    public interface IDependencyModel
    {
        void Clear();
        void Add<T>(T descriptor) where T : IDescriptor;
        IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerType { get; }
        IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerSubmodule { get; }
        IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerModule { get; }
        IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerMember { get; }

        /// <summary>
        /// These Out maps pair with the four above, one per granularity, and are also keyed by
        /// descriptor.
        /// </summary>
        IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerTypeOut { get; }
        IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerSubmoduleOut { get; }
        IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerModuleOut { get; }
        IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerMemberOut { get; }

        /// <summary>
        /// The decoded instructions of each analysed method.
        /// </summary>
        InstructionCache InstructionCache { get; }
    }
}
