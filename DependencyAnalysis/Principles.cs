/*
 * Checks a dependency model against three design principles and returns the findings as new
 * collections. Acyclic dependencies turns the outgoing submodule dependencies into a node graph
 * and hands it to cycle detection. Stable dependencies pairs each module or submodule with the
 * entities it uses and keeps the pairs whose target has a higher instability.
 * Don't-repeat-yourself gathers the project's members and runs the duplicate searches over them.
 * The class holds no fields, so each call works only from the model it is given.
 */
using System.Collections.Generic;
using System.Linq;

using DependencyAnalysis.Algorithms;
using DependencyAnalysis.DataModel;
using DependencyAnalysis.Internal;

namespace DependencyAnalysis
{
    public static class Principles
    {
        public static IList<IList<SubmoduleDescriptor>> AcyclicDependencies(IDependencyModel model)
        {
            // Maps each submodule to its graph node so that the edge pass can find a target's node
            // by its submodule.
            var map = new Dictionary<SubmoduleDescriptor, DependencyNode>();

            // create a graph of submodules and a map to find nodes
            foreach (SubmoduleDescriptor submodule in model.DependenciesPerSubmoduleOut.Keys)
            {
                var node = new DependencyNode { Tag = submodule };
                map.Add(submodule, node);
            }
            // Edges are added only after every node exists. A dependency whose target submodule is
            // not a key is dropped, and repeated references to one submodule give a single edge,
            // so ten calls into another submodule still make one edge.
            foreach (var entry in model.DependenciesPerSubmoduleOut)
            {
                var submodule = (SubmoduleDescriptor)entry.Key;
                var submoduleNode = map[submodule];

                foreach (var dependency in entry.Value)
                {
                    var referenceSubmodule = dependency.Target.ImplementingType.Submodule;
                    if (map.ContainsKey(referenceSubmodule))
                    {
                        var referenceNode = map[referenceSubmodule];
                        if (!submoduleNode.Dependencies.Contains(referenceNode))
                        {
                            submoduleNode.Dependencies.Add(referenceNode);
                        }
                    }
                }
            }

            // Every node is handed to the detection, and each reported cycle is mapped back to
            // submodules through the node's Tag.
            var detection = new TarjanCycleDetection();
            var cycles = detection.ReportCycles(map.Values.ToList());

            // The Cast is needed because a list of List<SubmoduleDescriptor> does not convert on
            // its own to IList<IList<SubmoduleDescriptor>>.
            return cycles.Select(cycle =>
                                        cycle.Select(node => (SubmoduleDescriptor)node.Tag).ToList())
                                         .Cast<IList<SubmoduleDescriptor>>().ToList();
        }

        public static IList<System.Tuple<T, double, T, double>> StableDependencies<T>(IDependencyModel model) where T : IDescriptor
        {
            // Any other descriptor type is rejected up front, because the instability and
            // aggregation calls below exist only for modules and submodules.
            if (typeof(T) != typeof(ModuleDescriptor) && typeof(T) != typeof(SubmoduleDescriptor))
            {
                throw new System.ArgumentException("generic parameter T must be ModuleDescriptor or SubmoduleDescriptor");
            }

            var metrics = new Metrics(model);
            // Instability is computed once per entity and cached, since an entity is read again as
            // a source and as the target of each dependency that points at it.
            var instabilityByEntity = new Dictionary<IDescriptor, double>();
            var usageDependencies = DependencyModel.GetDependencyStructureOut<T>(model);
            foreach (var entity in usageDependencies.Keys)
            {
                instabilityByEntity.Add(entity,
                                        typeof(T) == typeof(ModuleDescriptor)
                                          ? metrics.Instability((ModuleDescriptor)entity)
                                          : metrics.Instability((SubmoduleDescriptor)entity));
            }

            var result = new List<System.Tuple<T, double, T, double>>();
            foreach (var entry in usageDependencies)
            {
                var instability = instabilityByEntity[entry.Key];
                IEnumerable<IDescriptor> referencedEntities;
                if (typeof(T) == typeof(ModuleDescriptor))
                {
                    // The outgoing dependencies are collapsed to entities at the chosen level, so
                    // tuples are built per referenced entity, not per single dependency.
                    referencedEntities = VerifierUtilities.AggregateDependenciesToModules(entry.Value, false);
                }
                else
                {
                    referencedEntities = VerifierUtilities.AggregateDependenciesToSubmodules(entry.Value, false);
                }

                foreach (T entity in referencedEntities)
                {
                    // Every target is a key of the outgoing structure too, with an empty set when
                    // it depends on nothing, so it has an instability.
                    var referenceInstability = instabilityByEntity[entity];
                    // Only pairs where the user has the lower instability are kept: for A at 0.2
                    // using B at 0.8, 0.2 < 0.8 gives the tuple (A, 0.2, B, 0.8). B using A is not
                    // reported, and neither is a pair with equal values.
                    if (instability < referenceInstability)
                    {
                        result.Add(new System.Tuple<T, double, T, double>((T)entry.Key, instability, entity, referenceInstability));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The runs of at least minimalLength instructions that repeat between the project's
        /// methods or inside one of them.
        /// </summary>
        public static IEnumerable<CodeDuplicate> DontRepeatYourself(IDependencyModel model, int minimalLength)
        {
            // Only members of types whose module is part of the project are used; Distinct drops
            // repeated members so none is counted twice.
            var members = model.DependenciesPerType.Keys.Cast<TypeDescriptor>()
                .Where(x => x.Submodule.Module.IsPartOfProject)
                .SelectMany(x => x.Members)
                .Distinct();
            // The members are narrowed once with the length threshold and the instruction cache,
            // and that one result feeds both searches.
            var relevant = DontRepeatYourselfPrinciple.SelectRelevantMembers(minimalLength, members, model.InstructionCache);
            // Duplicates between members come first, then those inside a member; ToList runs both
            // searches before the method returns.
            return DontRepeatYourselfPrinciple.FindDuplicatesBetweenMembers(minimalLength, relevant)
                .Concat(DontRepeatYourselfPrinciple.FindDuplicatesInsideMembers(minimalLength, relevant))
                .ToList();
        }
    }
}
