/*
 * Stores dependencies at four levels: member, type, submodule and module. Each level has an
 * incoming map, keyed by the descriptor a dependency points to, and an outgoing map, keyed by the
 * one it comes from. Add either registers a bare descriptor in both maps of its level or hands a
 * dependency to AddDependency. AddDependency records the dependency at member level, then climbs
 * through implementing type, submodule and module until source and target share a container or the
 * dependency was already there. Each level has its own lock; the maps and the instruction cache
 * are serialized, and the locks are rebuilt when deserializing.
 */
#region Using Directives

using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace DependencyAnalysis.DataModel {
    [DataContract]
    [KnownType(typeof(MemberDescriptor))]
    [KnownType(typeof(TypeDescriptor))]
    [KnownType(typeof(SubmoduleDescriptor))]
    [KnownType(typeof(ModuleDescriptor))]
    [KnownType(typeof(HashSet<DependencyDescriptor>))]
    public class DependencyModel : IDependencyModel {
        #region Fields

        /// <summary>
        /// One lock per level. Clear takes all four nested in member, type, submodule, module
        /// order, while AddDependency takes them one at a time in that same order.
        /// </summary>
        private object _lockMembers = new object();
        private object _lockTypes = new object();
        private object _lockSubmodules = new object();
        private object _lockModules = new object();

        /// <summary>
        /// Incoming member map: the key is a member, the value holds the dependencies recorded with
        /// that member as Target. The type, submodule and module maps below do the same for the
        /// Target's container at their level.
        /// </summary>
        [DataMember]
        private Dictionary<IDescriptor, ISet<DependencyDescriptor>> _dependenciesPerMember =
            new Dictionary<IDescriptor, ISet<DependencyDescriptor>>();

        [DataMember]
        private Dictionary<IDescriptor, ISet<DependencyDescriptor>> _dependenciesPerType =
            new Dictionary<IDescriptor, ISet<DependencyDescriptor>>();

        [DataMember]
        private Dictionary<IDescriptor, ISet<DependencyDescriptor>> _dependenciesPerSubmodule =
            new Dictionary<IDescriptor, ISet<DependencyDescriptor>>();

        [DataMember]
        private Dictionary<IDescriptor, ISet<DependencyDescriptor>> _dependenciesPerModule =
            new Dictionary<IDescriptor, ISet<DependencyDescriptor>>();

        /// <summary>
        /// The outgoing maps mirror the incoming ones, keyed by the Source side. AddDependency
        /// gives each endpoint a key in both maps of a level, so a descriptor with no dependency in
        /// one direction still appears there with an empty set.
        /// </summary>
        [DataMember]
        private Dictionary<IDescriptor, ISet<DependencyDescriptor>> _dependenciesPerMemberOut =
            new Dictionary<IDescriptor, ISet<DependencyDescriptor>>();

        [DataMember]
        private Dictionary<IDescriptor, ISet<DependencyDescriptor>> _dependenciesPerTypeOut =
            new Dictionary<IDescriptor, ISet<DependencyDescriptor>>();

        [DataMember]
        private Dictionary<IDescriptor, ISet<DependencyDescriptor>> _dependenciesPerSubmoduleOut =
            new Dictionary<IDescriptor, ISet<DependencyDescriptor>>();

        [DataMember]
        private Dictionary<IDescriptor, ISet<DependencyDescriptor>> _dependenciesPerModuleOut =
            new Dictionary<IDescriptor, ISet<DependencyDescriptor>>();

        /// <summary>
        /// Serialized along with the maps; this class only exposes it and never clears it.
        /// </summary>
        [DataMember]
        private InstructionCache _instructionCache = new InstructionCache();

        #endregion

        #region Properties (and indexers)

        public InstructionCache InstructionCache {
            get { return _instructionCache; }
        }

        /// <summary>
        /// These properties hand out the stored dictionaries themselves, not copies.
        /// </summary>
        public IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerType {
            get { return _dependenciesPerType; }
        }

        public IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerSubmodule {
            get { return _dependenciesPerSubmodule; }
        }

        public IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerModule {
            get { return _dependenciesPerModule; }
        }

        public IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerMember {
            get { return _dependenciesPerMember; }
        }

        public IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerTypeOut {
            get { return _dependenciesPerTypeOut; }
        }

        public IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerSubmoduleOut {
            get { return _dependenciesPerSubmoduleOut; }
        }

        public IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerModuleOut {
            get { return _dependenciesPerModuleOut; }
        }

        public IDictionary<IDescriptor, ISet<DependencyDescriptor>> DependenciesPerMemberOut {
            get { return _dependenciesPerMemberOut; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Deserialization runs no constructor or field initialiser, so the locks are made here.
        /// </summary>
        [OnDeserializing]
        private void CreateLocks(StreamingContext context) {
            _lockMembers = new object();
            _lockTypes = new object();
            _lockSubmodules = new object();
            _lockModules = new object();
        }

        /// <summary>
        /// Holds all four level locks while emptying, so no Add can write a map during the clear;
        /// the instruction cache is left untouched.
        /// </summary>
        public void Clear() {
            lock (_lockMembers) {
                lock (_lockTypes) {
                    lock (_lockSubmodules) {
                        lock (_lockModules) {
                            _dependenciesPerMember.Clear();
                            _dependenciesPerType.Clear();
                            _dependenciesPerSubmodule.Clear();
                            _dependenciesPerModule.Clear();


                            _dependenciesPerMemberOut.Clear();
                            _dependenciesPerTypeOut.Clear();
                            _dependenciesPerSubmoduleOut.Clear();
                            _dependenciesPerModuleOut.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The maps are chosen by the static type argument, not by the runtime type, so T must be
        /// exactly MemberDescriptor, TypeDescriptor, SubmoduleDescriptor or ModuleDescriptor:
        /// Add&lt;IDescriptor&gt; with a member descriptor throws ArgumentException. A
        /// DependencyDescriptor is detected at run time instead and goes to AddDependency whatever
        /// T is.
        /// </summary>
        public void Add<T>(T descriptor) where T : IDescriptor {
            var dependency = descriptor as DependencyDescriptor;
            if (dependency != null) {
                AddDependency(dependency);
                return;
            }
            var dependencyMappingIn = GetDependencyStructureIn<T>(this);
            var dependencyMappingOut = GetDependencyStructureOut<T>(this);
            if (dependencyMappingIn == null || dependencyMappingOut == null)
                return;
            // Adding a descriptor that is already present keeps its existing sets.
            lock (GetLock<T>()) {
                if (!dependencyMappingIn.ContainsKey(descriptor))
                    dependencyMappingIn.Add(descriptor, new HashSet<DependencyDescriptor>());
                if (!dependencyMappingOut.ContainsKey(descriptor))
                    dependencyMappingOut.Add(descriptor, new HashSet<DependencyDescriptor>());
            }
        }

        /// <summary>
        /// Example: member A of type X depends on member B of type Y, and X and Y lie in one
        /// submodule. The dependency goes into DependenciesPerMember[B] and
        /// DependenciesPerMemberOut[A], then into DependenciesPerType[Y] and
        /// DependenciesPerTypeOut[X]. It stops there because both submodules are equal.
        /// </summary>
        private void AddDependency(DependencyDescriptor dependency) {
            var dependencyTargetMemberDescriptor = dependency.Target;
            var dependencySourceMemberDescriptor = dependency.Source;
            // A member depending on itself is not recorded at any level.
            if (dependencySourceMemberDescriptor.Equals(dependencyTargetMemberDescriptor))
                return;
            lock (_lockMembers) {
                // False means the dependency is already in the target's incoming set, so an
                // earlier call already climbed as far as this one would.
                if (!AddDependency(dependency, _dependenciesPerMember, dependencyTargetMemberDescriptor))
                    return;
                AddDependency(dependency, _dependenciesPerMemberOut, dependencySourceMemberDescriptor);
                // Each endpoint also gets a key, possibly with an empty set, in the map of the
                // other direction, so both sides are listed in both maps.
                AddDescriptorToDependencyStructure(_dependenciesPerMember, dependencySourceMemberDescriptor);
                AddDescriptorToDependencyStructure(_dependenciesPerMemberOut, dependencyTargetMemberDescriptor);
            }
            var targetTypeDescriptor = dependencyTargetMemberDescriptor.ImplementingType;
            var sourceTypeDescriptor = dependencySourceMemberDescriptor.ImplementingType;
            // Dependencies inside one type stop at member level; the same cut-off applies at the
            // submodule and module checks below.
            if (sourceTypeDescriptor.Equals(targetTypeDescriptor))
                return;
            lock (_lockTypes) {
                if (!AddDependency(dependency, _dependenciesPerType, targetTypeDescriptor))
                    return;
                AddDependency(dependency, _dependenciesPerTypeOut, sourceTypeDescriptor);
                AddDescriptorToDependencyStructure(_dependenciesPerType, sourceTypeDescriptor);
                AddDescriptorToDependencyStructure(_dependenciesPerTypeOut, targetTypeDescriptor);
            }
            var targetSubmoduleDescriptor = targetTypeDescriptor.Submodule;
            var sourceSubmoduleDescriptor = sourceTypeDescriptor.Submodule;
            if (sourceSubmoduleDescriptor.Equals(targetSubmoduleDescriptor))
                return;
            lock (_lockSubmodules) {
                if (!AddDependency(dependency, _dependenciesPerSubmodule, targetSubmoduleDescriptor))
                    return;
                AddDependency(dependency, _dependenciesPerSubmoduleOut, sourceSubmoduleDescriptor);
                AddDescriptorToDependencyStructure(_dependenciesPerSubmodule, sourceSubmoduleDescriptor);
                AddDescriptorToDependencyStructure(_dependenciesPerSubmoduleOut, targetSubmoduleDescriptor);
            }
            var targetModuleDescriptor = targetSubmoduleDescriptor.Module;
            var sourceModuleDescriptor = sourceSubmoduleDescriptor.Module;
            if (sourceModuleDescriptor.Equals(targetModuleDescriptor))
                return;
            lock (_lockModules) {
                // The duplicate result is ignored here because no higher level follows.
                AddDependency(dependency, _dependenciesPerModule, targetModuleDescriptor);
                AddDependency(dependency, _dependenciesPerModuleOut, sourceModuleDescriptor);
                AddDescriptorToDependencyStructure(_dependenciesPerModule, sourceModuleDescriptor);
                AddDescriptorToDependencyStructure(_dependenciesPerModuleOut, targetModuleDescriptor);
            }
        }

        /// <summary>
        /// Puts the dependency into the set stored under target, creating the key if needed.
        /// Returns false without change when the set already holds it, which AddDependency uses to
        /// stop climbing.
        /// </summary>
        private static bool AddDependency<TDescriptor>(DependencyDescriptor dependency, Dictionary<TDescriptor, ISet<DependencyDescriptor>> dependencyMapping, TDescriptor target) where TDescriptor : IDescriptor {
            var dependenciesSet = AddDescriptorToDependencyStructure(dependencyMapping, target);
            if (dependenciesSet.Contains(dependency))
                return false;
            dependenciesSet.Add(dependency);
            return true;
        }

        /// <summary>
        /// Returns the set stored under target, first storing a new empty set when the key is
        /// absent; an existing set is never replaced.
        /// </summary>
        private static ISet<DependencyDescriptor> AddDescriptorToDependencyStructure<TDescriptor>(Dictionary<TDescriptor, ISet<DependencyDescriptor>> dependencyMapping, TDescriptor target) where TDescriptor : IDescriptor {
            ISet<DependencyDescriptor> dependenciesSet;
            if (dependencyMapping.ContainsKey(target)) {
                dependenciesSet = dependencyMapping[target];
            } else {
                dependenciesSet = new HashSet<DependencyDescriptor>();
                dependencyMapping[target] = dependenciesSet;
            }
            return dependenciesSet;
        }

        /// <summary>
        /// Maps the static type argument to its level's lock; any other type, including IDescriptor
        /// itself, throws ArgumentException.
        /// </summary>
        private object GetLock<T>() {
            if (typeof (T) == typeof (MemberDescriptor))
                return _lockMembers;
            if (typeof (T) == typeof (TypeDescriptor))
                return _lockTypes;
            if (typeof (T) == typeof (SubmoduleDescriptor))
                return _lockSubmodules;
            if (typeof (T) == typeof (ModuleDescriptor))
                return _lockModules;
            throw new System.ArgumentException();
        }

        /// <summary>
        /// Selects on typeof(T) alone and reads through the IDependencyModel properties, so it
        /// works for any model instance. It accepts the same four types as GetLock and throws
        /// ArgumentException otherwise.
        /// </summary>
        internal static IDictionary<IDescriptor, ISet<DependencyDescriptor>> GetDependencyStructureIn<T>(IDependencyModel model) where T : IDescriptor {
            if (typeof (T) == typeof (MemberDescriptor))
                return model.DependenciesPerMember;
            if (typeof (T) == typeof (TypeDescriptor))
                return model.DependenciesPerType;
            if (typeof (T) == typeof (SubmoduleDescriptor))
                return model.DependenciesPerSubmodule;
            if (typeof (T) == typeof (ModuleDescriptor))
                return model.DependenciesPerModule;
            throw new System.ArgumentException();
        }

        /// <summary>
        /// Outgoing counterpart of GetDependencyStructureIn, with the same type rules.
        /// </summary>
        internal static IDictionary<IDescriptor, ISet<DependencyDescriptor>> GetDependencyStructureOut<T>(IDependencyModel model) where T : IDescriptor {
            if (typeof (T) == typeof (MemberDescriptor))
                return model.DependenciesPerMemberOut;
            if (typeof (T) == typeof (TypeDescriptor))
                return model.DependenciesPerTypeOut;
            if (typeof (T) == typeof (SubmoduleDescriptor))
                return model.DependenciesPerSubmoduleOut;
            if (typeof (T) == typeof (ModuleDescriptor))
                return model.DependenciesPerModuleOut;
            throw new System.ArgumentException();
        }

        #endregion
    }
}
