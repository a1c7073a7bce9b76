/*
 * Checks architectural rules against an injected dependency model and throws a DependencyException
 * that lists every violation it finds. Module checks compare the model's module keys with allowed
 * assembly names, submodule checks compare a module's submodules with an expected set, and
 * reference checks look up the dependencies of a target descriptor and filter them by who refers
 * to it. Versatility checks flag project types that have no referrers or only one. VerifyThat and
 * Report apply a caller predicate to every descriptor of a kind, and only VerifyThat throws. Every
 * rule reads the model; none of them changes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Internal
{
    /// <summary>
    /// Each public method builds its result from lookups in the model's DependenciesPerModule,
    /// DependenciesPerType and DependenciesPerMember dictionaries. The helpers in VerifierUtilities
    /// and DependencyModelConverter pick out descriptors and shape the results.
    /// </summary>
    public class Verifier : IVerifier
    {
        /// <summary>
        /// Set once by the constructor and read by every check; it is never replaced.
        /// </summary>
        private readonly IDependencyModel _dependencyModel;

        public Verifier(IDependencyModel dependencyModel)
        {
            _dependencyModel = dependencyModel;
        }

        /// <summary>
        /// Fails if a non-project, non-framework module is missing from the list, and also if a
        /// listed name matches no module in the model.
        /// </summary>
        public void VerifyForeignModules(IEnumerable<string> allowedForeigners)
        {
            // Reuses an existing array so the list is enumerated once, because it is read by both
            // checks below.
            var allowedModules = allowedForeigners as string[] ?? allowedForeigners.ToArray();

            VerifyModules(allowedModules, true);

            // Runs only after VerifyModules returns without throwing, so forbidden modules are
            // reported before unused allowed names.
            VerifyModulesAreUsed(allowedModules);
        }

        /// <summary>
        /// Compares against every module key in the model, project and framework modules included.
        /// For example, an allowed list of {"A", "B"} against modules {"A", "C"} reports "B".
        /// </summary>
        private void VerifyModulesAreUsed(IEnumerable<string> modules)
        {
            // Module names are collected once into an array, which is then searched for each
            // allowed name.
            var usedModules = _dependencyModel.DependenciesPerModule.Keys.Select(x =>
                             {
                                 return x.FullName;
                             }).ToArray();

            // A name listed twice and unused is reported twice, because the allowed list is not
            // de-duplicated.
            var unusedModules = modules.Where(module => !usedModules.Contains(module)).ToArray();

            if (unusedModules.Length == 0) return;

            VerifierUtilities.ThrowDependencyException(unusedModules, "Unreferenced module: {0}");
        }

        /// <summary>
        /// The foreigners flag picks which non-project modules are checked. True checks
        /// non-framework modules and false checks framework modules.
        /// </summary>
        private void VerifyModules(string[] allowedModules, bool foreigners)
        {
            var modules = _dependencyModel.DependenciesPerModule.Keys;
            var problematicModules = FindViolatingModules(allowedModules, foreigners, modules);

            if (problematicModules.Count == 0) return;

            var builder = new StringBuilder();

            // Writes one line for each referencing type per forbidden module. A forbidden module
            // with no dependencies still raises the exception but adds no line.
            foreach (var module in problematicModules.Keys)
            {
                var referencingTypes = problematicModules[module];
                foreach (var referencingType in referencingTypes)
                {
                    builder.AppendLine(string.Format("Forbidden module: {0} refers to {1}", referencingType.FullName, module.FullName));
                }
            }

            throw new DependencyException(builder.ToString());
        }

        /// <summary>
        /// Returns a map from each forbidden module to the set of types whose dependencies on it
        /// are recorded in the model. Allowed names are matched against FullName with exact,
        /// case-sensitive string comparison.
        /// </summary>
        private Dictionary<ModuleDescriptor, ISet<TypeDescriptor>> FindViolatingModules(string[] allowedModules, bool foreigners, ICollection<IDescriptor> modules)
        {
            var problematicModules = new Dictionary<ModuleDescriptor, ISet<TypeDescriptor>>();
            foreach (ModuleDescriptor module in modules)
            {
                // Project modules are never checked by either the foreign or the framework rule.
                if (!module.IsPartOfProject)
                {
                    // These two skips make the foreign and framework checks disjoint, so a
                    // non-project module is considered by exactly one of them.
                    if (foreigners && module.IsPartOfFramework) continue;
                    if (!foreigners && !module.IsPartOfFramework) continue;
                    // A module absent from the allowed list becomes a violation even when nothing
                    // refers to it; it then gets an empty set.
                    if (!allowedModules.Contains(module.FullName))
                    {
                        ISet<TypeDescriptor> typeDescriptors;
                        if (problematicModules.ContainsKey(module))
                            typeDescriptors = problematicModules[module];
                        else
                        {
                            // The new set is stored in the map before it is filled, so the
                            // additions below show up in the returned dictionary.
                            typeDescriptors = new HashSet<TypeDescriptor>();
                            problematicModules[module] = typeDescriptors;
                        }
                        // Only the implementing type of each dependency source is kept, so several
                        // members of one type collapse into a single entry.
                        foreach (var dependency in _dependencyModel.DependenciesPerModule[module])
                        {
                            if (!typeDescriptors.Contains(dependency.Source.ImplementingType))
                                typeDescriptors.Add(dependency.Source.ImplementingType);
                        }

                    }
                }
            }
            return problematicModules;
        }


        /// <summary>
        /// Turns each assembly into its simple name and then runs the string-based foreign-module
        /// check, including the unused-name check.
        /// </summary>
        public void VerifyForeignModules(IEnumerable<Assembly> allowedForeigners)
        {
            // A module's FullName is the assembly's simple name.
            VerifyForeignModules(allowedForeigners.Select(x => x.GetName().Name).ToArray());
        }

        /// <summary>
        /// Uses assembly simple names, the same way as the foreign-module overload.
        /// </summary>
        public void VerifyFrameworkModules(IEnumerable<Assembly> allowedFrameworkModules)
        {
            VerifyFrameworkModules(allowedFrameworkModules.Select(x => x.GetName().Name).ToArray());
        }

        /// <summary>
        /// Unlike the foreign-module check, this one does not fail when an allowed framework name
        /// matches no module.
        /// </summary>
        public void VerifyFrameworkModules(IEnumerable<string> allowedFrameworkModules)
        {
            var allowedModules = allowedFrameworkModules as string[] ?? allowedFrameworkModules.ToArray();

            // Passing false limits the check to non-project framework modules that are missing
            // from the list.
            VerifyModules(allowedModules, false);
        }

        /// <summary>
        /// Requires an exact two-way match: every submodule found must be allowed, and every
        /// allowed submodule must exist in the module.
        /// </summary>
        public void VerifySubmodulesInModule(ModuleDescriptor module, IEnumerable<SubmoduleDescriptor> allowedSubmodules)
        {
            if (!_dependencyModel.DependenciesPerModule.ContainsKey(module))
                throw new ArgumentException(string.Format("module '{0}' is not part of the dependency model", module));

            // Fetches the model's own key instance, the one equal to the argument, so its
            // Submodules come from the analysed model and not from the caller's descriptor.
            var requiredModule =
                (ModuleDescriptor)_dependencyModel.DependenciesPerModule.FirstOrDefault(x => Equals(x.Key, module)).Key;

            // Duplicate expected submodules collapse in the set, so listing one twice is harmless.
            var leftOverExpectedSubmodules = new HashSet<SubmoduleDescriptor>();
            foreach (SubmoduleDescriptor submodule in allowedSubmodules)
                leftOverExpectedSubmodules.Add(submodule);

            var problematicDescriptors = new List<SubmoduleDescriptor>();
            // Each submodule found removes its match from the expected set; one that is not
            // expected is recorded as unapproved. What is left afterwards exists only in the
            // expectation.
            foreach (var foundSubmodule in requiredModule.Submodules)
            {
                if (leftOverExpectedSubmodules.Contains(foundSubmodule))
                    leftOverExpectedSubmodules.Remove(foundSubmodule);
                else
                    problematicDescriptors.Add(foundSubmodule);
            }

            // Unapproved submodules are reported before missing ones.
            if (problematicDescriptors.Count > 0)
                VerifierUtilities.ThrowDependencyException(problematicDescriptors, "Unapproved submodule: {0}");

            // Reuses the list for the second report after clearing the first batch.
            problematicDescriptors.Clear();
            problematicDescriptors.AddRange(leftOverExpectedSubmodules);
            if (problematicDescriptors.Count > 0)
                VerifierUtilities.ThrowDependencyException(problematicDescriptors, "Submodule does not exist: {0}");
        }


        /// <summary>
        /// Flags dependencies from the referrer's types into the target where the target's
        /// implementing type shares no flag with abstractionType. For example, if only an interface
        /// flag is allowed, a reference to a concrete type is reported.
        /// </summary>
        public void VerifyAccessType<T>(IDescriptor referrer, T target, AbstractionType abstractionType) where T : class, IDescriptor
        {
            if (target == null)
                throw new ArgumentNullException("target");

            if (referrer == null)
                throw new ArgumentNullException("referrer");

            var sourceTypes = new HashSet<TypeDescriptor>();

            // Expands the referrer (a type, submodule, module and so on) into the set of types it
            // covers, which is then used as the allowed-source filter.
            VerifierUtilities.SelectTypes(_dependencyModel, referrer, sourceTypes);

            var dependencyStructure = DependencyModelConverter.GetDependencyStructureIn<T>(_dependencyModel);

            // A target with no entry in the structure has no recorded dependants, so the rule
            // passes.
            if (!dependencyStructure.ContainsKey(target))
                return;

            var targetDependencies = dependencyStructure[target];
            // The bitwise AND is zero only when none of the requested abstraction flags are set on
            // the target's implementing type.
            var problems = targetDependencies.Where(
                    x => (abstractionType & x.Target.ImplementingType.AbstractionType) == 0 && sourceTypes.Contains(x.Source.ImplementingType)).Select(x => x.Source).ToArray();

            if (problems.Length == 0)
                return;

            VerifierUtilities.ThrowDependencyException(problems, "Forbidden accessor: {0}");
        }

        /// <summary>
        /// Builds descriptors from reflection types, then asks whether any recorded dependency
        /// links them.
        /// </summary>
        public bool RefersTo(Type referrer, Type target)
        {
            return RefersTo(DescriptorBuilder.BuildTypeDescriptor(referrer), DescriptorBuilder.BuildTypeDescriptor(target));
        }

        public bool RefersTo(Assembly referrer, Assembly target)
        {
            return RefersTo(DescriptorBuilder.BuildModuleDescriptor(referrer), DescriptorBuilder.BuildModuleDescriptor(target));
        }

        /// <summary>
        /// Returns true if at least one dependency into the target matches the referrer. A target
        /// kind without a dependency structure raises ArgumentException.
        /// </summary>
        public bool RefersTo<T>(IDescriptor referrer, T target) where T : class, IDescriptor
        {
            if (referrer == null)
                throw new ArgumentNullException("referrer");

            if (target == null)
                throw new ArgumentNullException("target");

            var allDependencies = DependencyModelConverter.GetDependencyStructureIn<T>(_dependencyModel);
            // A target that is missing from the structure raises DependencyException in the
            // private overload; it does not return false.
            if (allDependencies != null) return RefersTo<IDescriptor>(referrer, target, allDependencies).Count > 0;

            throw new ArgumentException(string.Format("The type {0} is not supported for parameter target", target.GetType().Name));
        }

        /// <summary>
        /// Filters the target's incoming dependencies down to those whose source falls within the
        /// referrer, comparing at the referrer's own level of detail.
        /// </summary>
        private static IList<DependencyDescriptor> RefersTo<TDescriptor>(IDescriptor referrer,
            TDescriptor target, IDictionary<TDescriptor, ISet<DependencyDescriptor>> allDependencies) where TDescriptor : IDescriptor
        {
            // The default is a type comparison, which also stays in effect for any referrer kind
            // not listed below.
            Func<DependencyDescriptor, IDescriptor, bool> compareFunction = VerifierUtilities.CompareToType;
            if (referrer is TypeDescriptor)
                compareFunction = VerifierUtilities.CompareToType;
            else if (referrer is SubmoduleDescriptor)
                compareFunction = VerifierUtilities.CompareToNamespace;
            else if (referrer is ModuleDescriptor)
                compareFunction = VerifierUtilities.CompareToAssembly;
            else if (referrer is MemberDescriptor)
                compareFunction = VerifierUtilities.CompareToMember;

            // The target must be a key of the structure; a target with no entry is reported as not
            // being in the graph.
            if (allDependencies.ContainsKey(target))
            {
                var resultingDependencies = allDependencies[target];

                return resultingDependencies.Where(x => compareFunction(x, referrer)).ToList();
            }

            // Thrown for a target with no entry, so callers get an exception instead of an empty
            // list.
            throw new DependencyException(string.Format("The target {0} is not part of the dependency graph", target.FullName));
        }


        /// <summary>
        /// Throws if the referrer has any recorded dependency on the target. It raises
        /// ArgumentException when no dependency structure exists for the target's kind.
        /// </summary>
        public void VerifyDoesNotReferTo<T>(IDescriptor referrer, T target) where T : class, IDescriptor
        {
            if (referrer == null)
                throw new ArgumentNullException("referrer");

            if (target == null)
                throw new ArgumentNullException("target");

            var allDependencies = DependencyModelConverter.GetDependencyStructureIn<T>(_dependencyModel);
            if (allDependencies != null)
            {
                var dependencies = RefersTo<IDescriptor>(referrer, target, allDependencies);

                // The dependencies are reduced to the types involved; only when that yields at
                // least one type is the rule treated as broken.
                var forbiddenTypes = VerifierUtilities.AggregateDependenciesToTypes(dependencies, true).ToArray();
                if (!forbiddenTypes.Any()) 
                    return;

                VerifierUtilities.ThrowDependencyException(dependencies, "Forbidden accessor: {0}");
            }

            throw new ArgumentException(string.Format("The type {0} is not supported for parameter target", target.GetType().Name));
        }

        /// <summary>
        /// Every dependency into the target must come from a member that belongs to one of the
        /// allowed referrers.
        /// </summary>
        public void VerifyNoOtherReferrers<T>(IEnumerable<IDescriptor> referrers, T target) where T : class, IDescriptor
        {
            if (referrers == null)
                throw new ArgumentNullException("referrers");

            if (target == null)
                throw new ArgumentNullException("target");

            var allowedReferrers = new HashSet<string>();

            // Expands the allowed referrers into member identifiers, because dependency sources
            // are compared at member level.
            AggegateAllowedReferrers<T>(referrers, allowedReferrers);

            var dependencyStructure = DependencyModelConverter.GetDependencyStructureIn<T>(_dependencyModel);

            ICollection<DependencyDescriptor> allDependencies = null;
            // The dependencies are copied into an array, so the filtering below works on a
            // snapshot of the model's set.
            if (dependencyStructure.ContainsKey(target))
                allDependencies = dependencyStructure[target].ToArray();

            if (allDependencies == null)
                return; //this is ok, if target class has no dependants

            // Matching is by Identifier string, so a source counts as allowed whenever its
            // identifier equals one collected from the referrers.
            var problems = allDependencies.Where(x => !allowedReferrers.Contains(x.Source.Identifier)).Select(
                x => x.Source).ToArray();

            if (problems.Length == 0)
                return;

            VerifierUtilities.ThrowDependencyException(problems, "Forbidden accessor: {0}");
        }

        /// <summary>
        /// Turns each referrer into the identifiers of the members it contains. Members add
        /// themselves, while types, submodules and modules add every member key in
        /// DependenciesPerMember whose implementing type, submodule or module has the same
        /// identifier.
        /// </summary>
        private void AggegateAllowedReferrers<T>(IEnumerable<IDescriptor> referrers, HashSet<string> allowedReferrers) where T : class, IDescriptor
        {
            foreach (var referrer in referrers)
            {
                var member = referrer as MemberDescriptor;
                if (member != null)
                {
                    allowedReferrers.Add(member.Identifier);
                    continue;
                }

                var type = referrer as TypeDescriptor;
                if (type != null)
                {
                    // The member keys are cast to MemberDescriptor, so DependenciesPerMember is
                    // expected to hold only member descriptors.
                    _dependencyModel.DependenciesPerMember.Where(x => ((MemberDescriptor)x.Key).ImplementingType.Identifier == type.Identifier).
                        Select(x => x.Key).ToList().ForEach(x => allowedReferrers.Add(x.Identifier));
                    continue;
                }

                // A referrer of any kind other than member, type, submodule or module adds
                // nothing, which leaves its sources forbidden.
                var namespaceDescriptorRef = referrer as SubmoduleDescriptor;
                if (namespaceDescriptorRef != null)
                {
                    _dependencyModel.DependenciesPerMember.Where(x => ((MemberDescriptor)x.Key).ImplementingType.Submodule.Identifier == namespaceDescriptorRef.Identifier).
                        Select(x => x.Key).ToList().ForEach(x => allowedReferrers.Add(x.Identifier));
                    continue;
                }

                var module = referrer as ModuleDescriptor;
                if (module != null)
                {
                    _dependencyModel.DependenciesPerMember.Where(x => ((MemberDescriptor)x.Key).ImplementingType.Submodule.Module.Identifier == module.Identifier).
                        Select(x => x.Key).ToList().ForEach(x => allowedReferrers.Add(x.Identifier));
                    continue;
                }
            }
        }

        /// <summary>
        /// Runs the versatility rule on every project type in the model except the excepted ones,
        /// and collects all failures into one exception.
        /// </summary>
        public void VerifyVersatilityForProject(IEnumerable<IDescriptor> allowedExceptions)
        {
            if (allowedExceptions == null)
                throw new ArgumentNullException("allowedExceptions");


            var exceptionTypes = new HashSet<TypeDescriptor>();
            var exceptionTypeArray = allowedExceptions as IDescriptor[] ?? allowedExceptions.ToArray();
            if (exceptionTypeArray.Length > 0)
            {
                foreach (var exception in exceptionTypeArray)
                {
                    VerifierUtilities.SelectTypes(_dependencyModel, exception, exceptionTypes);
                }
            }


            // Only types whose module is part of the project are checked, so framework and foreign
            // types never fail this rule.
            var problematicType = _dependencyModel.DependenciesPerType.Where(
                x => ((TypeDescriptor)x.Key).Submodule.Module.IsPartOfProject && !exceptionTypes.Contains(x.Key)).Select(
                    x => x.Key).ToArray();

            var message = new StringBuilder();
            foreach (TypeDescriptor type in problematicType)
            {
                AppendVerifyVersatilityMessage(type, message);
            }
            if (message.Length > 0)
                throw new DependencyException(message.ToString());
        }

        /// <summary>
        /// Runs the same rule as VerifyVersatilityForProject, restricted to project types covered
        /// by toVerify.
        /// </summary>
        public void VerifyVersatility(IDescriptor toVerify, IList<IDescriptor> allowedExceptions)
        {
            if (toVerify == null)
                throw new ArgumentNullException("toVerify");

            if (allowedExceptions == null)
                throw new ArgumentNullException("allowedExceptions");

            var includedTypes = new HashSet<TypeDescriptor>();
            VerifierUtilities.SelectTypes(_dependencyModel, toVerify, includedTypes);

            var exceptionTypes = new HashSet<TypeDescriptor>();
            if (allowedExceptions.Count > 0)
            {
                foreach (var exception in allowedExceptions)
                {
                    VerifierUtilities.SelectTypes(_dependencyModel, exception, exceptionTypes);
                }
            }


            // A type is checked only if it is a project type, lies within toVerify and is not
            // covered by an exception.
            var problematicType = _dependencyModel.DependenciesPerType.Where(
                x => ((TypeDescriptor)x.Key).Submodule.Module.IsPartOfProject && includedTypes.Contains(x.Key) && !exceptionTypes.Contains(x.Key)).Select(
                    x => x.Key).ToArray();

            var message = new StringBuilder();
            foreach (TypeDescriptor type in problematicType)
            {
                AppendVerifyVersatilityMessage(type, message);
            }
            if (message.Length > 0)
                throw new DependencyException(message.ToString());
        }

        /// <summary>
        /// Checks one type. Generated types always pass, and a type unknown to the model is
        /// reported as not found.
        /// </summary>
        public void VerifyVersatility(TypeDescriptor type)
        {
            // Returns before the model lookup, so a generated type passes even when the model does
            // not contain it.
            if(type.IsGenerated)
                return;
            var errorMessage = new StringBuilder();
            if (!_dependencyModel.DependenciesPerType.Keys.Contains(type))
            {
                errorMessage.AppendLine(string.Format("the type {0} cannot be found", type.FullName));
            }
            else
            {
                AppendVerifyVersatilityMessage(type, errorMessage);
            }
            if (errorMessage.Length > 0)
                throw new DependencyException(errorMessage.ToString());
        }

        /// <summary>
        /// A type passes only when at least two distinct types refer to it. Dependencies on its
        /// implementing types count towards that total.
        /// </summary>
        private void AppendVerifyVersatilityMessage(TypeDescriptor type, StringBuilder errorMessage)
        {
            if (!_dependencyModel.DependenciesPerType.ContainsKey(type))
            {
                errorMessage.AppendLine(string.Format("the type {0} cannot be found", type.FullName));
                return;
            }

            // Dependencies into the type itself and into each implementing type are merged into
            // one list.
            var dependants = new List<DependencyDescriptor>();
            dependants.AddRange(_dependencyModel.DependenciesPerType[type]);
            // ImplementingTypes may be null; in that case only the type's own dependants are
            // counted.
            if (type.ImplementingTypes != null)
            {
                foreach (var t in type.ImplementingTypes)
                {
                    dependants.AddRange(_dependencyModel.DependenciesPerType[t]);
                }
            }

            // No dependants at all gives the "not referenced" message instead of the
            // single-referrer one.
            if (dependants.Count == 0)
            {
                errorMessage.AppendLine(string.Format("the type {0} is not referenced", type.FullName));
                return;
            }

            // Counts distinct source types and stops as soon as a second one appears.
            var hashedTypes = new HashSet<TypeDescriptor>();
            foreach (var dependant in dependants)
            {
                if (hashedTypes.Contains(dependant.Source.ImplementingType)) continue;
                hashedTypes.Add(dependant.Source.ImplementingType);
                // Stopping at two is enough, since only the difference between one and more than
                // one matters.
                if (hashedTypes.Count > 1)
                    break;
            }
            // For example, three dependencies that all come from class A leave the set as {A}, so
            // the type is reported as only referenced by A.
            if (hashedTypes.Count == 1)
            {
                errorMessage.AppendLine(string.Format("the type {0} is only referenced by {1}", type.FullName, hashedTypes.First()));
            }
        }

        /// <summary>
        /// Reports members under target that no dependency in DependenciesPerMember refers to. A
        /// visibility of zero means members of any visibility are checked.
        /// </summary>
        public void VerifyMembersAreUsed(IDescriptor target, NodeVisibility visibility)
        {
            var targetMembers = new HashSet<MemberDescriptor>();
            VerifierUtilities.SelectMembers(_dependencyModel, target, targetMembers);

            // Generated members, overrides, interface-defined members, type references and
            // parameterless instance or static constructors are left out, because they can be
            // reached without a recorded reference.
            var problematicMembers = (from member in targetMembers
                                      where
                                        !member.IsGenerated &&
                                        ! member.IsOverride &&
                                        ! member.IsDefinedByInterface &&
                                        member.MemberType != MemberType.TypeReference &&
                                        (visibility == 0 || (member.Visibility & visibility) != 0) &&
                                        member.Signature != "Void .ctor()" &&
                                        member.Signature != "Void .cctor()"
                                      select new { member, dependencies = _dependencyModel.DependenciesPerMember[member] }
                into i
                                      where i.dependencies.Count == 0
                                      select i.member).ToArray();

            // The rule passes when every remaining member has at least one dependency.
            if (problematicMembers.Length == 0) return;

            VerifierUtilities.ThrowDependencyException(problematicMembers, "Member {0} is not referenced.");
        }


        /// <summary>
        /// Applies the assumption to every descriptor of kind T by using a where-clause that
        /// accepts all.
        /// </summary>
        public void VerifyThat<T>(Func<T, State, bool> assumption) where T : IDescriptor
        {
            VerifyThat(assumption, x => true);
        }

        /// <summary>
        /// Every descriptor of kind T that passes the where-clause must satisfy the assumption. All
        /// failures are gathered and thrown together at the end.
        /// </summary>
        public void VerifyThat<T>(Func<T, State, bool> assumption, Predicate<T> whereClause) where T : IDescriptor
        {
            var descriptors = DependencyModelConverter.GetDependencyStructureIn<T>(_dependencyModel);

            var problems = false;
            var builder = new StringBuilder();
            foreach (T descriptor in descriptors.Keys)
            {
                if (!whereClause(descriptor)) continue;

                // A fresh State for each descriptor keeps one descriptor's message from leaking
                // into the next.
                var state = new State();
                if (assumption(descriptor, state)) continue;

                problems = true;
                builder.AppendLine(descriptor.FullName + " violates assumption " + (string.IsNullOrEmpty(state.Message) ? string.Empty : state.Message));
            }

            // Throws only after the whole loop, so one exception lists every violating descriptor.
            if (problems) throw new DependencyException(builder.ToString());
        }

        /// <summary>
        /// Reports over all descriptors of kind T, using a where-clause that accepts all.
        /// </summary>
        public IList<Tuple<T, State>> Report<T>(Func<T, State, bool> metric) where T : IDescriptor
        {
            return Report(metric, x => true);
        }

        /// <summary>
        /// Returns each filtered descriptor for which the metric is true, together with the State
        /// the metric filled in. The result is an empty list if none match, and nothing is thrown.
        /// </summary>
        public IList<Tuple<T, State>> Report<T>(Func<T, State, bool> metric, Predicate<T> whereClause) where T : IDescriptor
        {
            var descriptors = DependencyModelConverter.GetDependencyStructureIn<T>(_dependencyModel);

            var result = new List<Tuple<T, State>>();
            foreach (T descriptor in descriptors.Keys)
            {
                if (!whereClause(descriptor)) continue;

                var state = new State();
                // The metric may write to the State whatever its outcome, but the State is kept
                // only for descriptors where the metric returns true.
                var fulfilling = metric(descriptor, state);
                if (fulfilling)
                    result.Add(new Tuple<T, State>(descriptor, state));
            }

            return result;
        }
    }
}
