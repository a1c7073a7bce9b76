/*
 * Builds a tree of report objects, with one report at the root, then project modules, submodules,
 * types and members. Each node is a new T filled with figures from Setup.Metrics. FetchReport is
 * the entry point: it requires Setup, reads the model's per-module outgoing dependency map, and
 * hands it to FetchModules. Each Fetch method makes one node per child and calls the next level
 * down. Metric properties are assigned through dynamic, so their names are resolved on T only at
 * runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Serialization
{
    public class MetricsReport : IReport
    {
        /// <summary>
        /// Must be assigned before FetchReport; it supplies both the dependency model and the
        /// metrics calculator used at every level.
        /// </summary>
        public Setup Setup { get; set; }

        public IReportObject FetchReport<T>() where T : IReportObject, new()
        {
            if (Setup == null)
            {
                throw new InvalidOperationException();
            }

            // TypeName and Name are set through T's compile-time members. The node is then held as
            // dynamic, so a T without a settable Modules property fails only when that assignment
            // runs.
            dynamic report = new T
                {
                    TypeName = "Report",
                    Name = "Metrics Summary"
                };

            // Only the keys of this map are used below; the dependency sets themselves are not
            // read.
            IDictionary<IDescriptor,ISet<DependencyDescriptor>> projectModuleOutgoingDependencies = Setup.Model.DependenciesPerModuleOut;
            
            report.Modules = FetchModules<T>(projectModuleOutgoingDependencies);

            return report;
        }

        /// <summary>
        /// Returns the List&lt;T&gt; typed as object, and the caller assigns it to report.Modules.
        /// </summary>
        private object FetchModules<T>(IDictionary<IDescriptor,ISet<DependencyDescriptor>> moduleOut) where T : IReportObject, new()
        {
            dynamic list = new List<T>();

            // The foreach casts each IDescriptor key to ModuleDescriptor, so a key of any other
            // descriptor type throws InvalidCastException.
            foreach (ModuleDescriptor key in moduleOut.Keys)
            {
                // Modules outside the project are skipped, so external modules appear nowhere in
                // the report.
                if (key.IsPartOfProject)
                {
                     dynamic item = new T
                            {
                                TypeName = "Module",
                                Name = key.FullName
                            };
                     item.DistanceFromMainSequence = Setup.Metrics.DistanceFromMainSequence(key);
                     item.Instability = Setup.Metrics.Instability(key);
                     item.Abstractness = Setup.Metrics.Abstractness(key);
                     item.RelationalCohesion = Setup.Metrics.RelationalCohesion(key);
                     item.AfferentCoupling = Setup.Metrics.AfferentCoupling(key);
                     item.EfferentCoupling = Setup.Metrics.EfferentCoupling(key);
                     // Counted here rather than by Setup.Metrics: the types of all submodules are
                     // summed. For example, submodules with 3 and 4 types give 7.
                     item.NumberOfTypes = key.Submodules.SelectMany(x => x.Types).Count();
                     item.Identifier = key.Identifier;
                     // The recursion into submodules, then types, then members fills the whole
                     // subtree before this module node is added to the list.
                     item.Submodules = FetchSubmodules<T>(key);

                     list.Add(item);
                }
            }

            return list;
        }

        private List<T> FetchSubmodules<T>(ModuleDescriptor module) where T : IReportObject, new()
        {
            var list = new List<T>();
            foreach (var submodule in module.Submodules)
            {
                dynamic item = new T
                {
                    TypeName = "Submodule",
                    Name = submodule.FullName
                };
                item.DistanceFromMainSequence = Setup.Metrics.DistanceFromMainSequence(submodule);
                item.Instability = Setup.Metrics.Instability(submodule);
                item.Abstractness = Setup.Metrics.Abstractness(submodule);
                item.RelationalCohesion = Setup.Metrics.RelationalCohesion(submodule);
                item.AfferentCoupling = Setup.Metrics.AfferentCoupling(submodule);
                item.EfferentCoupling = Setup.Metrics.EfferentCoupling(submodule);
                // A direct count of the submodule's Types, the same collection FetchTypes walks to
                // build the child list below.
                item.NumberOfTypes = submodule.Types.Count;
                item.Identifier = submodule.Identifier;
                item.Types = FetchTypes<T>(submodule);

                list.Add(item);
            }
            return list;
        }

        private List<T> FetchTypes<T>(SubmoduleDescriptor submodule) where T : IReportObject, new()
        {
            var list = new List<T>();
            foreach (var type in submodule.Types)
            {
                dynamic item = new T
                {
                    TypeName = "Type",
                    Name = type.Name
                };
                // Type nodes get a wider set of metrics than modules. Because T is one class for
                // all levels, it must expose every property used at any level.
                item.LackOfCohesion = Setup.Metrics.LackOfCohesion(type);
                item.NumberOfFields = Setup.Metrics.NumberOfFields(type);
                item.NumberOfInterfaces = Setup.Metrics.NumberOfInterfaces(type);
                item.NumberOfInstructions = Setup.Metrics.NumberOfInstructions(type);
                item.NumberOfMethods = Setup.Metrics.NumberOfMethods(type);
                item.NumberOfChildren = Setup.Metrics.NumberOfChildren(type);
                item.NumberOfOverriddenMethods = Setup.Metrics.NumberOfOverriddenMethods(type);
                item.CyclomaticComplexity = Setup.Metrics.CyclomaticComplexity(type);
                item.SpecializationIndex = Setup.Metrics.SpecializationIndex(type);
                item.DepthOfInheritance = Setup.Metrics.DepthOfInheritance(type);
                item.AssociationBetweenClasses = Setup.Metrics.AssociationBetweenClasses(type);
                item.AfferentCoupling = Setup.Metrics.AfferentCoupling(type);
                item.EfferentCoupling = Setup.Metrics.EfferentCoupling(type);
                item.Identifier = type.Identifier;
                item.Members = FetchMembers<T>(type);

                list.Add(item);
            }

            return list;
        }
        
        private List<T> FetchMembers<T>(TypeDescriptor type) where T : IReportObject, new()
        {
            var list = new List<T>();
            // A type with no members yields an empty list rather than null, and member nodes are
            // the leaves of the tree with no further children.
            foreach (var member in type.Members)
            {
                dynamic item = new T
                {
                    TypeName = "Member",
                    Name = member.Name
                };
                item.CyclomaticComplexity = Setup.Metrics.CyclomaticComplexity(member);
                item.NumberOfInstructions = Setup.Metrics.NumberOfInstructions(member);
                item.NestingDepth = Setup.Metrics.NestingDepth(member);
                item.NumberOfParameters = Setup.Metrics.NumberOfParameters(member);
                item.NumberOfVariables = Setup.Metrics.NumberOfVariables(member);
                item.AfferentCoupling = Setup.Metrics.AfferentCoupling(member);
                item.EfferentCoupling = Setup.Metrics.EfferentCoupling(member);
                item.Identifier = member.Identifier;

                list.Add(item);
            }

            return list;
        }
    }
}
