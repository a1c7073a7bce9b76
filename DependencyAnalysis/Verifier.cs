namespace DependencyAnalysis
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    using DependencyAnalysis.DataModel;

    /// <summary>
    ///     Implements the verification process which checks dependencies for potential issues.
    /// </summary>
    public class Verifier : IVerifier
    {
        #region Fields

        private readonly IDependencyModel _dependencyModel;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="Verifier" /> class.
        /// </summary>
        /// <param name="dependencyModel">The dependency model.</param>
        public Verifier(IDependencyModel dependencyModel)
        {
            _dependencyModel = dependencyModel;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Verifies that all foreign modules in use are contained inside the list.
        /// </summary>
        /// <param name="allowedForeigners">A list of the full names of allowed foreign modules.</param>
        public void VerifyForeignModules(ICollection<string> allowedForeigners)
        {
            // The forbidden-module check runs first, so if any forbidden module exists, that error
            // is thrown and the unused-module check is never reached.
            VerifyModules(allowedForeigners, true);
            VerifyModulesAreUsed(allowedForeigners);
        }

        /// <summary>
        /// Reports every allowed module that the model does not list as used. A name that is
        /// spelled differently from ModuleDescriptor.FullName, such as a short name, shows up as
        /// unreferenced here.
        /// </summary>
        private void VerifyModulesAreUsed(IEnumerable<string> modules)
        {
            var usedModules = _dependencyModel.DependenciesPerModule.Keys.Select(x => x.FullName).ToArray();
            // Each name is found by a linear search in an array, which costs allowed count times
            // used count comparisons. This only matters for very long lists.
            var unusedModules = modules.Where(module => !usedModules.Contains(module)).ToArray();

            if (unusedModules.Length == 0)
            {
                return;
            }

            VerifierUtilities.ThrowDependencyException(unusedModules, "Unreferenced module: {0}");
        }

        private void VerifyModules(ICollection<string> allowedModules, bool foreigners)
        {
            var modules = _dependencyModel.DependenciesPerModule.Keys;

            var modulesAndRelatedTypes = new Dictionary<ModuleDescriptor, ISet<TypeDescriptor>>();
            foreach (ModuleDescriptor module in modules)
            {
                // Modules of the project itself are never checked against the allowed list.
                if (module.IsPartOfProject)
                {
                    continue;
                }

                // The foreigners flag selects which kind of non-project module is checked: true
                // checks foreign modules and skips framework modules, false checks framework
                // modules and skips the rest.
                if (foreigners && module.IsPartOfFramework)
                {
                    continue;
                }

                if (!foreigners && !module.IsPartOfFramework)
                {
                    continue;
                }

                if (allowedModules.Contains(module.FullName))
                {
                    continue;
                }

                ISet<TypeDescriptor> references;
                if (modulesAndRelatedTypes.ContainsKey(module))
                {
                    references = modulesAndRelatedTypes[module];
                }
                else
                {
                    references = new HashSet<TypeDescriptor>();
                    modulesAndRelatedTypes[module] = references;
                }

                foreach (var dependency in _dependencyModel.DependenciesPerModule[module])
                {
                    // The set keeps each referring type only once, so a module that is reached
                    // from many members of one type gives only one message line for that type.
                    if (!references.Contains(dependency.Source.ImplementingType))
                    {
                        references.Add(dependency.Source.ImplementingType);
                    }
                }
            }

            if (modulesAndRelatedTypes.Count == 0)
            {
                return;
            }

            var sb = new StringBuilder();
            foreach (var module in modulesAndRelatedTypes.Keys)
            {
                var relatedTypes = modulesAndRelatedTypes[module];
                foreach (var relatedType in relatedTypes)
                {
                    sb.AppendLine(string.Format("Forbidden module: {0} refers to {1}", relatedType.FullName, module.FullName));
                }
            }

            throw new DependencyException(sb.ToString());
        }

        /// <summary>
        ///     Verifies that all foreign modules in use are contained inside the collection.
        /// </summary>
        /// <param name="allowedForeigners">A collection of allowed foreign modules.</param>
        public void VerifyForeignModules(ICollection<Assembly> allowedForeigners)
        {
            VerifyForeignModules(allowedForeigners.Select(x => x.FullName).ToArray());
        }

        /// <summary>
        ///     Verifies that all framework modules in use are contained inside the collection.
        /// </summary>
        /// <param name="allowedFrameworkModules">A collection of allowed framework modules.</param>
        public void VerifyFrameworkModules(ICollection<Assembly> allowedFrameworkModules)
        {
            VerifyFrameworkModules(allowedFrameworkModules.Select(x => x.FullName).ToArray());
        }

        /// <summary>
        ///     Verifies that all framework modules in use are contained inside the list.
        /// </summary>
        /// <param name="allowedFrameworkModules">A list of the full names of allowed framework modules.</param>
        public void VerifyFrameworkModules(ICollection<string> allowedFrameworkModules)
        {
            // Unlike the foreign-module check, this one does not report listed framework modules
            // that go unused.
            VerifyModules(allowedFrameworkModules, false);
        }

        /// <summary>
        ///     Verifies that there are no references regarding the target member and a given abstractionType.
        /// </summary>
        /// <param name="referrer">The referrer.</param>
        /// <param name="target">The target member.</param>
        /// <param name="abstractionType">The abstraction type to filter.</param>
        /// <typeparam name="T">A code entity (such as member or type descriptor).</typeparam>
        public void VerifyAccessType<T>(IDescriptor referrer, T target, AbstractionType abstractionType)
            where T : class, IDescriptor
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            if (referrer == null)
            {
                throw new ArgumentNullException("referrer");
            }

            var sourceTypes = new HashSet<TypeDescriptor>();
            VerifierUtilities.SelectTypes(_dependencyModel, referrer, sourceTypes);

            var allDependencies = DependencyModel.GetDependencyStructureIn<T>(_dependencyModel);

            if (!allDependencies.ContainsKey(target))
            {
                return;
            }

            // Keeps only dependencies whose target's implementing type has none of the given
            // abstraction flags and whose source type lies inside the referrer's scope. For
            // example, if abstractionType holds two flags and the target type carries either one,
            // that dependency is ignored.
            var sourceMembers = allDependencies[target]
                .Where(x => (abstractionType & x.Target.ImplementingType.AbstractionType) == 0 && sourceTypes.Contains(x.Source.ImplementingType)).Select(x => x.Source).ToArray();

            if (sourceMembers.Length == 0)
            {
                return;
            }

            VerifierUtilities.ThrowDependencyException(sourceMembers, "Forbidden accessor: {0}");
        }

        /// <summary>
        ///     Determines whether the referrer type refers to the target type.
        /// </summary>
        /// <param name="referrer">The referrer.</param>
        /// <param name="target">The target.</param>
        /// <returns>
        ///     <c>true</c> if referrer refers to the target; otherwise, <c>false</c>.
        /// </returns>
        public bool RefersTo(Type referrer, Type target)
        {
            return this.RefersTo(DescriptorBuilder.BuildTypeDescriptor(referrer), DescriptorBuilder.BuildTypeDescriptor(target));
        }

        /// <summary>
        ///     Determines whether the referrer assembly refers to the target assembly.
        /// </summary>
        /// <param name="referrer">The referrer.</param>
        /// <param name="target">The target.</param>
        /// <returns>
        ///     <c>true</c> if referrer refers to the target; otherwise, <c>false</c>.
        /// </returns>
        public bool RefersTo(Assembly referrer, Assembly target)
        {
            return this.RefersTo(DescriptorBuilder.BuildAssemblyDescriptor(referrer), DescriptorBuilder.BuildAssemblyDescriptor(target));
        }

        /// <summary>
        ///     Determines whether the referrer refers to the target.
        /// </summary>
        /// <param name="referrer">The referrer.</param>
        /// <param name="target">The target.</param>
        /// <returns>
        ///     <c>true</c> if referrer refers to the target; otherwise, <c>false</c>.
        /// </returns>
        public bool RefersTo<T>(IDescriptor referrer, T target)
                    where T : class, IDescriptor
        {
            if (referrer == null)
            {
                throw new ArgumentNullException("referrer");
            }

            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            var allDependencies = DependencyModel.GetDependencyStructureIn<T>(_dependencyModel);

            // A null structure means T has no dependency view, so the descriptor kind is not
            // supported and an ArgumentException is thrown.
            if (allDependencies != null)
            {
                // The dictionary is handed on as keyed by IDescriptor, so the target lookup works
                // on IDescriptor keys.
                return this.RefersTo<IDescriptor>(referrer, target, allDependencies);
            }

            throw new ArgumentException(string.Format("The type {0} is not supported for parameter target", target.GetType().Name));
        }

        private bool RefersTo<TDescriptor>(
            IDescriptor referrer,
            TDescriptor target, 
            IDictionary<TDescriptor, ISet<DependencyDescriptor>> allDependencies)
                where TDescriptor : IDescriptor
        {
            // CompareToType is the default when the referrer is none of the four known descriptor
            // kinds.
            Func<DependencyDescriptor, IDescriptor, bool> compareFunction = VerifierUtilities.CompareToType;

            // The comparison level follows the kind of the referrer: type, namespace (submodule),
            // assembly (module) or member.
            if (referrer is TypeDescriptor)
            {
                compareFunction = VerifierUtilities.CompareToType;
            }
            else if (referrer is SubmoduleDescriptor)
            {
                compareFunction = VerifierUtilities.CompareToNamespace;
            }
            else if (referrer is ModuleDescriptor)
            {
                compareFunction = VerifierUtilities.CompareToAssembly;
            }
            else if (referrer is MemberDescriptor)
            {
                compareFunction = VerifierUtilities.CompareToMember;
            }

            if (allDependencies.ContainsKey(target))
            {
                var dependencies = allDependencies[target];
                return dependencies.Any(x => compareFunction(x, referrer));
            }

            // A target that is missing from the graph raises an exception rather than returning
            // false, so callers cannot use this method to test whether a target exists.
            throw new DependencyException(string.Format("The target {0} is not part of the dependency graph", target.FullName));
        }

        /// <summary>
        ///     Verifies that the given target has no other referrers than the given ones.
        /// </summary>
        /// <param name="referrers">A collection of allowed referrers.</param>
        /// <param name="target">The target member.</param>
        /// <typeparam name="T">A code entity (such as member or type descriptor).</typeparam>
        public void VerifyNoOtherReferrers<T>(IList<IDescriptor> referrers, T target)
            where T : class, IDescriptor
        {
            if (referrers == null)
            {
                throw new ArgumentNullException("referrers");
            }

            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // Allowed referrers are collected as member identifiers, because every dependency
            // source is compared by its Identifier. Types, namespaces and modules are expanded
            // into the members they contain.
            var allowedReferrers = new HashSet<string>();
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
                    // Each key of DependenciesPerMember is cast to MemberDescriptor, so that
                    // dictionary must hold only member descriptors, or the cast throws.
                    _dependencyModel.DependenciesPerMember
                        .Where(x => ((MemberDescriptor)x.Key).ImplementingType.Identifier == type.Identifier)
                        .Select(x => x.Key)
                        .ToList()
                        .ForEach(x => allowedReferrers.Add(x.Identifier));

                    continue;
                }

                var namespaceDescriptorRef = referrer as SubmoduleDescriptor;
                if (namespaceDescriptorRef != null)
                {
                    _dependencyModel.DependenciesPerMember
                        .Where(x => ((MemberDescriptor)x.Key).ImplementingType.Submodule.Identifier == namespaceDescriptorRef.Identifier)
                        .Select(x => x.Key)
                        .ToList()
                        .ForEach(x => allowedReferrers.Add(x.Identifier));

                    continue;
                }

                var module = referrer as ModuleDescriptor;
                if (module != null)
                {
                    _dependencyModel.DependenciesPerMember
                        .Where(x => ((MemberDescriptor)x.Key).ImplementingType.Submodule.Module.Identifier == module.Identifier)
                        .Select(x => x.Key)
                        .ToList()
                        .ForEach(x => allowedReferrers.Add(x.Identifier));
                }
            }

            var allDependenciesOnTarget = DependencyModel.GetDependencyStructureIn<T>(_dependencyModel);

            ICollection<DependencyDescriptor> dependencies = null;
            // A target with no entry in the dependency structure has no referrers at all, so the
            // method returns without error.
            if (allDependenciesOnTarget.ContainsKey(target))
            {
                dependencies = allDependenciesOnTarget[target].ToArray();
            }

            if (dependencies == null)
            {
                return;
            }

            // Any source whose identifier was not collected above is forbidden. Because the match
            // is on identifiers, descriptor instances only need to agree on Identifier.
            var forbiddenAccessors = dependencies.Where(x => !allowedReferrers.Contains(x.Source.Identifier)).Select(x => x.Source).ToArray();

            if (forbiddenAccessors.Length == 0)
            {
                return;
            }

            VerifierUtilities.ThrowDependencyException(forbiddenAccessors, "Forbidden accessor: {0}");
        }

        /// <summary>
        ///     Verifies the versatility for a project.
        /// </summary>
        /// <param name="allowedExceptions">A list of allowed types which are allowed to break the versatility rule.</param>
        public void VerifyVersatilityForProject(IList<IDescriptor> allowedExceptions)
        {
            if (allowedExceptions == null)
            {
                throw new ArgumentNullException("allowedExceptions");
            }

            var exceptionTypes = new HashSet<TypeDescriptor>();

            // An empty exception list leaves the set empty, so no project type is excused.
            if (allowedExceptions.Count > 0)
            {
                foreach (var item in allowedExceptions)
                {
                    VerifierUtilities.SelectTypes(_dependencyModel, item, exceptionTypes);
                }
            }

            // Every project type that is not an exception is checked. The key is both cast to
            // TypeDescriptor and looked up in the exception set, so it must be a TypeDescriptor.
            var nonVersatilityTypes = _dependencyModel.DependenciesPerType.Where(
                x => ((TypeDescriptor)x.Key).Submodule.Module.IsPartOfProject && !exceptionTypes.Contains(x.Key)).Select(x => x.Key).ToArray();

            var sb = new StringBuilder();
            foreach (TypeDescriptor nonVersatilityType in nonVersatilityTypes)
            {
                AppendVerifyVersatilityMessage(nonVersatilityType, sb);
            }

            if (sb.Length > 0)
            {
                throw new DependencyException(sb.ToString());
            }
        }

        /// <summary>
        ///     Verifies the versatility of the given type.
        /// </summary>
        /// <param name="toVerify">The target to verify.</param>
        /// <param name="allowedExceptions">A list of allowed types which are allowed to break the versatility rule.</param>
        public void VerifyVersatility(IDescriptor toVerify, IList<IDescriptor> allowedExceptions)
        {
            if (toVerify == null)
            {
                throw new ArgumentNullException("toVerify");
            }

            if (allowedExceptions == null)
            {
                throw new ArgumentNullException("allowedExceptions");
            }

            var includedTypes = new HashSet<TypeDescriptor>();
            VerifierUtilities.SelectTypes(_dependencyModel, toVerify, includedTypes);

            var exceptionTypes = new HashSet<TypeDescriptor>();

            if (allowedExceptions.Count > 0)
            {
                foreach (var item in allowedExceptions)
                {
                    VerifierUtilities.SelectTypes(_dependencyModel, item, exceptionTypes);
                }
            }

            // Limits the check to project types that fall inside the scope of toVerify and are not
            // excused.
            var nonVersatilityTypes = _dependencyModel.DependenciesPerType.Where(x => ((TypeDescriptor)x.Key).Submodule.Module.IsPartOfProject && includedTypes.Contains(x.Key) && !exceptionTypes.Contains(x.Key)).Select(x => x.Key).ToArray();

            var sb = new StringBuilder();

            foreach (TypeDescriptor nonVersatilityType in nonVersatilityTypes)
            {
                AppendVerifyVersatilityMessage(nonVersatilityType, sb);
            }

            if (sb.Length > 0)
            {
                throw new DependencyException(sb.ToString());
            }
        }

        /// <summary>
        ///     Verifies the versatility for the given <see cref="TypeDescriptor"/>.
        /// </summary>
        /// <param name="type">The type which is to verify.</param>
        public void VerifyVersatility(TypeDescriptor type)
        {
            // Generated types are always skipped, even though they are never listed as exceptions.
            if (type.IsGenerated)
            {
                return;
            }

            var sb = new StringBuilder();

            // The missing-type check is also done inside AppendVerifyVersatilityMessage, so here
            // it only picks which path builds the same message.
            if (!_dependencyModel.DependenciesPerType.Keys.Contains(type))
            {
                sb.AppendLine(string.Format("the type {0} cannot be found", type.FullName));
            }
            else
            {
                AppendVerifyVersatilityMessage(type, sb);
            }

            if (sb.Length > 0)
            {
                throw new DependencyException(sb.ToString());
            }
        }

        private void AppendVerifyVersatilityMessage(TypeDescriptor type, StringBuilder errorMessage)
        {
            if (!_dependencyModel.DependenciesPerType.ContainsKey(type))
            {
                errorMessage.AppendLine(string.Format("the type {0} cannot be found", type.FullName));
                return;
            }

            // Collects the dependencies on the type together with those on its implementing types,
            // so a type that is reached only through an implementing type still counts as
            // referenced.
            var referencedByBaseType = new List<DependencyDescriptor>();
            referencedByBaseType.AddRange(_dependencyModel.DependenciesPerType[type]);

            if (type.ImplementingTypes != null)
            {
                // Each implementing type is looked up with the indexer, without a check, so it
                // must be a key in DependenciesPerType or a KeyNotFoundException is thrown.
                foreach (TypeDescriptor item in type.ImplementingTypes)
                {
                    referencedByBaseType.AddRange(_dependencyModel.DependenciesPerType[item]);
                }
            }

            if (referencedByBaseType.Count == 0)
            {
                errorMessage.AppendLine(string.Format("the type {0} is not referenced", type.FullName));
            }
            else
            {
                HashSet<TypeDescriptor> referralTypes = new HashSet<TypeDescriptor>();
                foreach (DependencyDescriptor item in referencedByBaseType)
                {
                    if (!referralTypes.Contains(item.Source.ImplementingType))
                    {
                        referralTypes.Add(item.Source.ImplementingType);

                        // Two distinct referring types are already enough to show the type is used
                        // from more than one place, so the scan stops early and no message is
                        // written.
                        if (referralTypes.Count > 1)
                        {
                            break;
                        }
                    }
                }

                // A count of zero cannot happen here, because the list is not empty, so every
                // remaining case means the type and its implementing types are used from one type
                // only.
                if (referralTypes.Count == 1)
                {
                    errorMessage.AppendLine(string.Format("the type {0} is only referenced by {1}", type.FullName, referralTypes.First()));
                }
            }
        }

        /// <summary>
        ///     Verifies that all members of the descriptor are really used.
        /// </summary>
        /// <param name="target">The target to verify.</param>
        /// <param name="visibility">The visibility of the members which are to verify.</param>
        public void VerifyMembersAreUsed(IDescriptor target, NodeVisibility visibility)
        {
            var relevantTypes = new HashSet<MemberDescriptor>();
            VerifierUtilities.SelectMembers(_dependencyModel, target, relevantTypes);

            // Generated members, overrides and members defined by an interface are left out,
            // because their callers may be reached only through the base declaration. A visibility
            // of None matches every visibility.
            MemberDescriptor[] notReferencedMembers = relevantTypes
                .Where(x => !x.IsGenerated && !x.IsOverride && !x.IsDefinedByInterface && (visibility == NodeVisibility.None || (x.Visibility & visibility) != 0))
                .Select(member => new
                {
                    member = member,
                    dependencies = _dependencyModel.DependenciesPerMember[member]
                })
                .Where(i => i.dependencies.Count == 0)
                .Select(i => i.member).ToArray();

            if (notReferencedMembers.Length == 0)
            {
                return;
            }

            VerifierUtilities.ThrowDependencyException(notReferencedMembers, "Member {0} is not referenced.");
        }

        /// <summary>
        ///     Verifies that a certain assumption is true for each member for the given type.
        /// </summary>
        /// <param name="assumption">The assumption.</param>
        /// <typeparam name="T">A code entity (such as member or type descriptor).</typeparam>
        public void VerifyThat<T>(Func<T, State, bool> assumption)
            where T : IDescriptor
        {
            this.VerifyThat(assumption, x => true);
        }

        /// <summary>
        ///     Verifies that a certain assumption is true for each member for the given type.
        /// </summary>
        /// <param name="assumption">The assumption.</param>
        /// <param name="whereClause">An additional filter.</param>
        /// <typeparam name="T">A code entity (such as member or type descriptor).</typeparam>
        public void VerifyThat<T>(Func<T, State, bool> assumption, Predicate<T> whereClause)
            where T : IDescriptor
        {
            // Unlike RefersTo, this does not check for a null structure, so a T that is not
            // supported fails while the keys are being enumerated.
            var allDependencies = DependencyModel.GetDependencyStructureIn<T>(_dependencyModel);

            var hasViolations = false;
            var errorMessages = new StringBuilder();

            foreach (var item in allDependencies.Keys)
            {
                // Keys are cast to T, so GetDependencyStructureIn<T> must hold T instances as
                // keys. Each check gets a fresh State, so messages do not carry over from one
                // descriptor to the next.
                var memberDescriptor = (T)item;

                if (!whereClause(memberDescriptor))
                {
                    continue;
                }

                var state = new State();
                if (assumption(memberDescriptor, state))
                {
                    continue;
                }

                hasViolations = true;
                // The descriptor's name is always written, and the message from the assumption is
                // added only when it has text.
                errorMessages.AppendLine(memberDescriptor.FullName + " violates assumption " + (string.IsNullOrEmpty(state.Message) ? string.Empty : state.Message));
            }

            if (!hasViolations)
            {
                return;
            }

            throw new DependencyException(errorMessages.ToString());
        }

        /// <summary>
        ///     Creates a view on given type and calculates a metric on each <see cref="IDescriptor"/>.
        /// </summary>
        /// <param name="metric">The metric to calculate.</param>
        /// <typeparam name="T">A code entity (such as member or type descriptor).</typeparam>
        /// <returns>A list with all descriptors and states.</returns>
        public IList<Tuple<T, State>> Report<T>(Action<T, State> metric)
            where T : IDescriptor
        {
            return this.Report(metric, x => true);
        }

        /// <summary>
        ///     Creates a view on given type and calculates a metric on each <see cref="IDescriptor"/>.
        /// </summary>
        /// <param name="metric">The metric to calculate.</param>
        /// <param name="whereClause"> An additional filter.</param>
        /// <typeparam name="T">A code entity (such as member or type descriptor).</typeparam>
        /// <returns>A list with all descriptors and states.</returns>
        public IList<Tuple<T, State>> Report<T>(Action<T, State> metric, Predicate<T> whereClause)
            where T : IDescriptor
        {
            var allDependencies = DependencyModel.GetDependencyStructureIn<T>(_dependencyModel);

            var result = new List<Tuple<T, State>>();
            foreach (var item in allDependencies.Keys)
            {
                var memberDescriptor = (T)item;

                if (!whereClause(memberDescriptor))
                {
                    continue;
                }

                // Each descriptor gets its own State, which is returned next to it in the result.
                // Descriptors that the filter rejects are left out of the list.
                var state = new State();
                metric(memberDescriptor, state);

                result.Add(new Tuple<T, State>(memberDescriptor, state));
            }

            return result;
        }

        #endregion
    }
}
