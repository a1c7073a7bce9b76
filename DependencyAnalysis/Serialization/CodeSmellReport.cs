/*
 * Builds a code smell report as a tree of dynamic report objects, scoring members, then types,
 * submodules and modules. Members first get one point per duplicate group. Each level is then
 * scored by its own metric callback through Setup.Verifier, and each item's points are added to
 * its parent's entry in a dictionary. That dictionary becomes the propagated input of the next
 * level and is emptied once consumed. Cyclic and unstable dependencies add points directly onto
 * submodule and module items, and the grand total sums the module metric points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Serialization
{
    /// <summary>
    /// Setup must be assigned before FetchReport, because it supplies the model, the metrics and
    /// the verifier used at every level.
    /// </summary>
    public class CodeSmellReport : IReport
    {
        public Setup Setup { get; set; }

        /// <summary>
        /// Bundles one level of the roll-up: the items of this level (TCurrent), the parent level
        /// (TNext) that collects their totals, and how they are selected and scored.
        /// </summary>
        private class FillSmellParameters<TNext, TCurrent>
            where TNext : IDescriptor
            where TCurrent : IDescriptor
        {
            /// <summary>
            /// Receives each scored item's points under its parent, for use as the next level's
            /// PropagatedSmell.
            /// </summary>
            public Dictionary<TNext, int> NextLevel;
            /// <summary>
            /// Points arriving from the level below, keyed by items of this level; entries are
            /// removed as they are emitted and the rest are cleared.
            /// </summary>
            public Dictionary<TCurrent, int> PropagatedSmell;
            /// <summary>
            /// Metric property name under which propagated points are recorded, such as
            /// "Duplication".
            /// </summary>
            public string PropagatedValueName;
            /// <summary>
            /// TypeName given to every report item of this level, not only propagated ones.
            /// </summary>
            public string PropagatedTypeName;
            public Predicate<TCurrent> Filter;
            /// <summary>
            /// Scores one item, storing its metrics object in State.Value.
            /// </summary>
            public Func<TCurrent, State, bool> Metric;
        }

        public IReportObject FetchReport<T>()
            where T : IReportObject, new()
        {
            // Every later step reads Setup.Model, Setup.Metrics or Setup.Verifier.
            if (Setup == null)
                throw new InvalidOperationException();

            // Dynamic lets properties like Members and SmellPoints be set on T without T declaring
            // them.
            dynamic ireport = new T();
            ireport.Name = "Code Smell";
            ireport.TypeName = "Report";
            var memberSmell = new Dictionary<MemberDescriptor, int>();
            // Duplicate counts seed the member level before members are scored.
            FillSmellFromDuplicates(memberSmell);

            var typeSmell = new Dictionary<TypeDescriptor, int>();
            ireport.Members = FillSmell<TypeDescriptor, MemberDescriptor, T>(new FillSmellParameters<TypeDescriptor, MemberDescriptor>
            {
                NextLevel = typeSmell,
                PropagatedSmell = memberSmell,
                PropagatedValueName = "Duplication",
                PropagatedTypeName = "Member",
                Filter = Filters.MyMembers,
                Metric = DoesMemberSmell<T>
            });

            var submoduleSmell = new Dictionary<SubmoduleDescriptor, int>();
            // typeSmell, filled by the member pass, is now the propagated input; FillSmell clears
            // it afterwards.
            ireport.Types = FillSmell<SubmoduleDescriptor, TypeDescriptor, T>(new FillSmellParameters<SubmoduleDescriptor, TypeDescriptor>
            {
                NextLevel = submoduleSmell,
                PropagatedSmell = typeSmell,
                PropagatedValueName = "FromMembers",
                PropagatedTypeName = "Type",
                Filter = Filters.MyTypes,
                Metric = DoesTypeSmell<T>
            });

            var moduleSmell = new Dictionary<ModuleDescriptor, int>();
            var submodules = FillSmell<ModuleDescriptor, SubmoduleDescriptor, T>(new FillSmellParameters<ModuleDescriptor, SubmoduleDescriptor>
            {
                NextLevel = moduleSmell,
                PropagatedSmell = submoduleSmell,
                PropagatedValueName = "FromTypes",
                PropagatedTypeName = "Submodule",
                Filter = Filters.MySubmodules,
                Metric = DoesSubmoduleSmell<T>
            });
            ireport.Submodules = submodules;
            // Cycle and instability points are added after submodule totals already went into
            // moduleSmell, so they stay on the submodule items and do not raise module scores.
            FillSmellFromCyclicDependencies(submodules);
            FillSmellFromInstableDependencies<SubmoduleDescriptor, T>(submodules);

            var submodulesSmell = new Dictionary<ModuleDescriptor, int>();
            // Modules are also their own next level here; only non-null parents are added, and
            // submodulesSmell is not read afterwards.
            var modules = FillSmell<ModuleDescriptor, ModuleDescriptor, T>(new FillSmellParameters<ModuleDescriptor, ModuleDescriptor>
            {
                NextLevel = submodulesSmell,
                PropagatedSmell = moduleSmell,
                PropagatedValueName = "FromSubmodules",
                PropagatedTypeName = "Module",
                Filter = Filters.MyModules,
                Metric = DoesModuleSmell<T>
            });
            ireport.Modules = modules;

            FillSmellFromInstableDependencies<ModuleDescriptor, T>(modules);

            // Must run last so that every module's metrics are final.
            ireport.SmellPoints = SumTotalSmell(ireport);
            return ireport;
        }

        private static int SumTotalSmell(IReportObject ireport)
        {
            dynamic r = ireport;
            int sum = 0;
            // Modules whose Metrics lack SmellPoints raise RuntimeBinderException and add nothing;
            // points written on the module item itself are not included.
            foreach (var m in r.Modules)
            {
                try
                {
                    sum += m.Metrics.SmellPoints;
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                }
            }
            return sum;
        }

        private void FillSmellFromInstableDependencies<TDescriptor, T>(IList<T> reportItems)
            where TDescriptor : IDescriptor
            where T : IReportObject, new()
        {
            // Each tuple's first element is the flagged descriptor; each occurrence adds one
            // point, so a descriptor listed twice gains 2.
            var instables = Principles.StableDependencies<TDescriptor>(Setup.Model);
            foreach (var instable in instables)
            {
                // First throws InvalidOperationException if no item carries this full name, so
                // every flagged descriptor must have been emitted at this level.
                dynamic rIt = reportItems.First(x => Equals(x.Name, instable.Item1.FullName));
                try
                {
                    // Reading a SmellPoints that was never set raises RuntimeBinderException, and
                    // the catch starts the count at 1.
                    rIt.SmellPoints = rIt.SmellPoints + 1;
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                {
                    rIt.SmellPoints = 1;
                }
            }
        }

        private void FillSmellFromCyclicDependencies<T>(IList<T> submodules)
            where T : IReportObject, new()
        {
            // Each cycle lists submodules, so a submodule in two cycles gains 2 points.
            var cycles = Principles.AcyclicDependencies(Setup.Model);
            foreach (var cycle in cycles)
                foreach (var submodule in cycle)
                {
                    dynamic rIt = submodules.First(x => Equals(x.Name, submodule.FullName));
                    try
                    {
                        rIt.SmellPoints = rIt.SmellPoints + 1;
                    }
                    catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                    {
                        rIt.SmellPoints = 1;
                    }
                }
        }

        /// <summary>
        /// Builds one level's report items and fills parameters.NextLevel with parent totals.
        /// </summary>
        private List<T> FillSmell<TNext, TCurrent, T>(FillSmellParameters<TNext, TCurrent> parameters)
            where TNext : IDescriptor
            where TCurrent : IDescriptor
            where T : IReportObject, new()
        {
            var currentLevel = new List<T>();

            var smellingItems = Setup.Verifier.Report(parameters.Metric, parameters.Filter);
            // Smelling items go first so they absorb and remove their propagated points; the next
            // call then emits only items that smelled solely through their children.
            AddExpandoObjectBySmellingItem(parameters, smellingItems, currentLevel);
            AddExpandoObjectByPropagatedSmell(parameters, currentLevel);

            // Leftovers were emitted just above, so the propagated dictionary is emptied in place.
            parameters.PropagatedSmell.Clear();
            return currentLevel;
        }

        private static void AddExpandoObjectByPropagatedSmell<TNext, TCurrent, T>(FillSmellParameters<TNext, TCurrent> parameters, List<T> currentLevel)
            where TNext : IDescriptor
            where TCurrent : IDescriptor
            where T : IReportObject, new()
        {
            foreach (var ps in parameters.PropagatedSmell)
            {
                // These items did not smell on their own, so their whole score is the propagated
                // value.
                dynamic expando = new T { Name = ps.Key.FullName, TypeName = parameters.PropagatedTypeName };
                dynamic metric = new T { TypeName = "Metrics" };
                metric.SmellPoints = ps.Value;
                metric.Set(parameters.PropagatedValueName, ps.Value);
                expando.Metrics = metric;
                var parent = ps.Key.Parent;
                // Passes the same value up, so a type whose members sum to 5 adds 5 to its
                // submodule.
                AddSmellPointsToNextLevel(parameters.NextLevel, parent, ps.Value);
                currentLevel.Add(expando);
            }
        }

        private static void AddExpandoObjectBySmellingItem<TNext, TCurrent, T>(FillSmellParameters<TNext, TCurrent> parameters, IList<Tuple<TCurrent, State>> smellingItems, List<T> currentLevel)
            where TNext : IDescriptor
            where TCurrent : IDescriptor
            where T : IReportObject, new()
        {
            foreach (var smell in smellingItems)
            {
                // Item name is the descriptor's full name, which the dependency passes later match
                // against.
                dynamic expando = new T { Name = smell.Item1.FullName, TypeName = parameters.PropagatedTypeName };

                dynamic metric = smell.Item2.Value;
                // metric and expando.Metrics are read from the same State value set by the scoring
                // callback.
                expando.Metrics = smell.Item2.Value;

                // Adds children's points to the item's own: a type scoring 2 with 3 from members
                // reaches 5.
                if (parameters.PropagatedSmell.ContainsKey(smell.Item1))
                {
                    var propSmellPoints = parameters.PropagatedSmell[smell.Item1];
                    try
                    {
                        // Falls back to the propagated points alone when the metrics object has no
                        // SmellPoints yet.
                        metric.SmellPoints = metric.SmellPoints + propSmellPoints;
                    }
                    catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
                    {
                        metric.SmellPoints = propSmellPoints;
                    }
                    metric.Set(parameters.PropagatedValueName, propSmellPoints);
                    // Removal keeps the item from being emitted a second time by
                    // AddExpandoObjectByPropagatedSmell.
                    parameters.PropagatedSmell.Remove(smell.Item1);
                }

                // The combined score, own plus propagated, is what flows to the parent.
                int smellPoints = metric.SmellPoints;
                var parent = smell.Item1.Parent;
                AddSmellPointsToNextLevel(parameters.NextLevel, parent, smellPoints);
                currentLevel.Add(expando);
            }
        }

        /// <summary>
        /// Accumulates points per parent; the cast throws InvalidCastException if the parent is not
        /// a TNext.
        /// </summary>
        private static void AddSmellPointsToNextLevel<TNext>(Dictionary<TNext, int> nextLevel, IDescriptor nextLevelItem, int smellPoints)
            where TNext : IDescriptor
        {
            int old = 0;
            // Items without a parent contribute to no next-level entry.
            if (nextLevelItem != null)
            {
                if (nextLevel.ContainsKey((TNext)nextLevelItem))
                    old = nextLevel[(TNext)nextLevelItem];
                // Repeated calls sum up: members with 2 and 3 points under one type leave it at 5.
                nextLevel[(TNext)nextLevelItem] = old + smellPoints;
            }
        }

        private void FillSmellFromDuplicates(Dictionary<MemberDescriptor, int> smellFromDuplicates)
        {
            // Each duplicate group lists its members; each appearance adds one point, so a member
            // in three groups gets 3.
            var dups = Principles.DontRepeatYourself(Setup.Model, 40);
            int smellPoints;
            foreach (var dup in dups)
            {
                foreach (var member in dup.Members)
                {
                    smellPoints = 0;
                    if (smellFromDuplicates.ContainsKey(member))
                        smellPoints = smellFromDuplicates[member];
                    smellFromDuplicates[member] = smellPoints + 1;
                }
            }
        }

        /// <summary>
        /// Scores a type by counting threshold breaches; for example, LCOM 0.97 with 12 methods and
        /// 12 fields earns 1 point, and nothing else applies under 20 fields and 20 methods.
        /// </summary>
        private bool DoesTypeSmell<T>(TypeDescriptor x, State state)
            where T : IReportObject, new()
        {
            double lcom = Setup.Metrics.LackOfCohesion(x);
            int numberOfFields = Setup.Metrics.NumberOfFields(x);
            int numberOfMethods = Setup.Metrics.NumberOfMethods(x);
            int numberOfInstructions = Setup.Metrics.NumberOfInstructions(x);
            int cyclomaticComplexity = Setup.Metrics.CyclomaticComplexity(x);
            double si = Setup.Metrics.SpecializationIndex(x);

            dynamic metric = new T { TypeName = "Metrics" };
            // State.Value is set before scoring so the metrics object is attached even when the
            // type does not smell.
            state.Value = metric;
            metric.LackOfCohesion = lcom;
            metric.NumberOfFields = numberOfFields;
            metric.NumberOfInstructions = numberOfInstructions;
            metric.NumberOfMethods = numberOfMethods;
            metric.CyclomaticComplexity = cyclomaticComplexity;
            metric.SpecializationIndex = si;

            int smellPoints = 0;
            // Low cohesion counts only for types with at least 10 methods and 10 fields.
            if (lcom > 0.95 && numberOfMethods >= 10 && numberOfFields >= 10)
                smellPoints += 1;

            // Enums are exempt from the field-count rule.
            if (numberOfFields > 20 && !x.IsEnum)
                smellPoints += 1;

            if (numberOfInstructions > 2000)
                smellPoints += 1;
            if (numberOfMethods > 20)
                smellPoints += 1;
            if (cyclomaticComplexity > 200)
                smellPoints += 1;
            if (si > 1.2)
                smellPoints += 1;

            // With zero points the type reports no smell and SmellPoints stays unset.
            if (smellPoints == 0)
                return false;
            metric.SmellPoints = smellPoints;

            return true;
        }

        /// <summary>
        /// Unlike types and members, submodules always return true, so each filtered submodule gets
        /// an item even with 0 points.
        /// </summary>
        private bool DoesSubmoduleSmell<T>(SubmoduleDescriptor x, State state)
            where T : IReportObject, new()
        {
            // The distance is taken as absolute, so -0.9 and 0.9 both exceed 0.8.
            double dms = Math.Abs(Setup.Metrics.DistanceFromMainSequence(x));
            double rc = Setup.Metrics.RelationalCohesion(x);

            dynamic metric = new T { TypeName = "Metrics" };
            state.Value = metric;
            metric.DistanceFromMainSequence = dms;
            metric.RelationalCohesion = rc;

            int smellPoints = 0;
            if (dms > 0.8)
                smellPoints += 1;
            // Relational cohesion outside 1.5 to 4 scores; 1.2 together with a distance of 0.9
            // gives 2 points.
            if (rc > 4 || rc < 1.5)
                smellPoints += 1;

            metric.SmellPoints = smellPoints;
            return true;
        }

        /// <summary>
        /// Uses the same rules as DoesSubmoduleSmell and likewise always returns true.
        /// </summary>
        private bool DoesModuleSmell<T>(ModuleDescriptor x, State state)
            where T : IReportObject, new()
        {
            double dms = Math.Abs(Setup.Metrics.DistanceFromMainSequence(x));
            double rc = Setup.Metrics.RelationalCohesion(x);

            dynamic metric = new T { TypeName = "Metrics" };
            state.Value = metric;
            metric.DistanceFromMainSequence = dms;
            metric.RelationalCohesion = rc;

            int smellPoints = 0;
            if (dms > 0.8)
                smellPoints += 1;
            if (rc > 4 || rc < 1.5)
                smellPoints += 1;

            metric.SmellPoints = smellPoints;
            return true;
        }

        /// <summary>
        /// Scores a member by counting threshold breaches; 5 parameters and 10 variables on a
        /// non-override give 2 points.
        /// </summary>
        private bool DoesMemberSmell<T>(MemberDescriptor x, State state)
            where T : IReportObject, new()
        {
            int nestingDepth = Setup.Metrics.NestingDepth(x);
            int cyclomaticComplexity = Setup.Metrics.CyclomaticComplexity(x);
            int numberOfInstructions = Setup.Metrics.NumberOfInstructions(x);
            int numberOfVariables = Setup.Metrics.NumberOfVariables(x);
            int numberOfParameters = Setup.Metrics.NumberOfParameters(x);

            dynamic metric = new T { TypeName = "Metrics" };
            state.Value = metric;
            metric.NumberOfParameters = numberOfParameters;
            metric.NumberOfVariables = numberOfVariables;
            metric.NumberOfInstructions = numberOfInstructions;
            metric.CyclomaticComplexity = cyclomaticComplexity;
            metric.NestingDepth = nestingDepth;

            int smellPoints = 0;
            // Overrides and interface-defined members are exempt from the parameter rule.
            if (!(x.IsOverride || x.IsDefinedByInterface) && numberOfParameters > 3)
                smellPoints += 1;

            if (numberOfVariables > 8)
                smellPoints += 1;

            if (numberOfInstructions > 200)
                smellPoints += 1;

            if (cyclomaticComplexity > 20)
                smellPoints += 1;

            if (nestingDepth > 5)
                smellPoints += 1;

            // With zero points the member reports no smell and SmellPoints stays unset.
            if (smellPoints == 0)
                return false;
            metric.SmellPoints = smellPoints;

            return true;
        }
    }
}
