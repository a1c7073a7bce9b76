using System;
using System.Collections.Generic;
using System.Linq;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis
{
    /// <summary>
    /// Software metrics computed from the dependency model: the package metrics of R.C. Martin for
    /// modules and submodules, and size, coupling and complexity metrics for types and members.
    /// </summary>
    public class Metrics
    {
        protected IDependencyModel Model { get; private set; }

        public Metrics(IDependencyModel model)
        {
            Model = model;
        }

        #region package metrics

        /// <summary>
        /// I = Ce / (Ca + Ce); 0 when the module has no couplings.
        /// </summary>
        public double Instability(ModuleDescriptor module)
        {
            return Instability(AfferentCoupling(module), EfferentCoupling(module));
        }

        public double Instability(SubmoduleDescriptor submodule)
        {
            return Instability(AfferentCoupling(submodule), EfferentCoupling(submodule));
        }

        private static double Instability(int afferent, int efferent)
        {
            return afferent + efferent == 0 ? 0 : (double)efferent / (afferent + efferent);
        }

        /// <summary>
        /// A = abstract types and interfaces / all types; 0 when there are no types.
        /// </summary>
        public double Abstractness(ModuleDescriptor module)
        {
            return Abstractness(TypesOf(module));
        }

        public double Abstractness(SubmoduleDescriptor submodule)
        {
            return Abstractness(submodule.Types);
        }

        private static double Abstractness(ICollection<TypeDescriptor> types)
        {
            if (types.Count == 0) return 0;
            return (double)types.Count(x => x.AbstractionType == AbstractionType.Abstract || x.AbstractionType == AbstractionType.Interface) / types.Count;
        }

        /// <summary>
        /// D = A + I - 1; its absolute value is the distance from the main sequence.
        /// </summary>
        public double DistanceFromMainSequence(ModuleDescriptor module)
        {
            return Abstractness(module) + Instability(module) - 1;
        }

        public double DistanceFromMainSequence(SubmoduleDescriptor submodule)
        {
            return Abstractness(submodule) + Instability(submodule) - 1;
        }

        /// <summary>
        /// H = (R + 1) / N, with R the relationships between the unit's own types and N the number
        /// of its types; 0 when there are no types.
        /// </summary>
        public double RelationalCohesion(ModuleDescriptor module)
        {
            return RelationalCohesion(TypesOf(module));
        }

        public double RelationalCohesion(SubmoduleDescriptor submodule)
        {
            return RelationalCohesion(submodule.Types);
        }

        private double RelationalCohesion(ICollection<TypeDescriptor> types)
        {
            if (types.Count == 0) return 0;
            var unit = new HashSet<TypeDescriptor>(types);
            var relationships = types.Sum(type =>
                VerifierUtilities.AggregateDependenciesToTypes(Outgoing(Model.DependenciesPerTypeOut, type), false)
                    .Count(target => !target.Equals(type) && unit.Contains(target)));
            return (relationships + 1.0) / types.Count;
        }

        private static ICollection<TypeDescriptor> TypesOf(ModuleDescriptor module)
        {
            return module.Submodules.SelectMany(x => x.Types).Distinct().ToList();
        }

        #endregion

        #region coupling

        /// <summary>
        /// Ca: the number of other modules that depend on the module.
        /// </summary>
        public int AfferentCoupling(ModuleDescriptor module)
        {
            return VerifierUtilities.AggregateDependenciesToModules(Outgoing(Model.DependenciesPerModule, module), true).Count();
        }

        public int AfferentCoupling(SubmoduleDescriptor submodule)
        {
            return VerifierUtilities.AggregateDependenciesToSubmodules(Outgoing(Model.DependenciesPerSubmodule, submodule), true).Count();
        }

        public int AfferentCoupling(TypeDescriptor type)
        {
            return VerifierUtilities.AggregateDependenciesToTypes(Outgoing(Model.DependenciesPerType, type), true).Count();
        }

        public int AfferentCoupling(MemberDescriptor member)
        {
            return VerifierUtilities.AggregateDependenciesToMembers(Outgoing(Model.DependenciesPerMember, member), true).Count();
        }

        /// <summary>
        /// Ce: the number of other modules the module depends on.
        /// </summary>
        public int EfferentCoupling(ModuleDescriptor module)
        {
            return VerifierUtilities.AggregateDependenciesToModules(Outgoing(Model.DependenciesPerModuleOut, module), false).Count();
        }

        public int EfferentCoupling(SubmoduleDescriptor submodule)
        {
            return VerifierUtilities.AggregateDependenciesToSubmodules(Outgoing(Model.DependenciesPerSubmoduleOut, submodule), false).Count();
        }

        public int EfferentCoupling(TypeDescriptor type)
        {
            return VerifierUtilities.AggregateDependenciesToTypes(Outgoing(Model.DependenciesPerTypeOut, type), false).Count();
        }

        public int EfferentCoupling(MemberDescriptor member)
        {
            return VerifierUtilities.AggregateDependenciesToMembers(Outgoing(Model.DependenciesPerMemberOut, member), false).Count();
        }

        /// <summary>
        /// The dependencies the map holds for the descriptor; none when it is not a key.
        /// </summary>
        private static IEnumerable<DependencyDescriptor> Outgoing(IDictionary<IDescriptor, ISet<DependencyDescriptor>> map, IDescriptor descriptor)
        {
            ISet<DependencyDescriptor> dependencies;
            return map.TryGetValue(descriptor, out dependencies) ? dependencies : Enumerable.Empty<DependencyDescriptor>();
        }

        /// <summary>
        /// The number of distinct members of other types that the type's methods use.
        /// </summary>
        public int AssociationBetweenClasses(TypeDescriptor type)
        {
            return MethodsOf(type)
                .SelectMany(x => Outgoing(Model.DependenciesPerMemberOut, x))
                .Where(x => x.ReferenceType == ReferenceType.AccessMember && !type.Equals(x.Target.ImplementingType))
                .Select(x => x.Target)
                .Distinct()
                .Count();
        }

        #endregion

        #region types

        /// <summary>
        /// LCOM = 1 - sum over fields of the methods using the field / (methods * fields); 0 when
        /// the type has no methods or no fields.
        /// </summary>
        public double LackOfCohesion(TypeDescriptor type)
        {
            var methods = MethodsOf(type).ToList();
            var fields = type.Members.Where(x => x.MemberType == MemberType.Field).ToList();
            if (methods.Count == 0 || fields.Count == 0) return 0;
            var accesses = fields.Sum(field => methods.Count(method =>
                Outgoing(Model.DependenciesPerMemberOut, method).Any(x => field.Equals(x.Target))));
            return 1 - (double)accesses / (methods.Count * fields.Count);
        }

        public int NumberOfFields(TypeDescriptor type)
        {
            return type.Members.Count(x => x.MemberType == MemberType.Field);
        }

        public int NumberOfMethods(TypeDescriptor type)
        {
            return MethodsOf(type).Count();
        }

        public int NumberOfOverriddenMethods(TypeDescriptor type)
        {
            return MethodsOf(type).Count(x => x.IsOverride);
        }

        /// <summary>
        /// The number of interfaces the type implements.
        /// </summary>
        public int NumberOfInterfaces(TypeDescriptor type)
        {
            if (type.Type != null) return type.Type.GetInterfaces().Length;
            return type.InheritedTypes == null ? 0 : type.InheritedTypes.Count(x => x.AbstractionType == AbstractionType.Interface);
        }

        /// <summary>
        /// The number of direct subtypes in the model: a type that inherits this one through
        /// another of its bases is not counted.
        /// </summary>
        public int NumberOfChildren(TypeDescriptor type)
        {
            return type.ImplementingTypes == null ? 0 : type.ImplementingTypes.Count(x =>
                !x.InheritedTypes.Any(y => y.InheritedTypes != null && y.InheritedTypes.Contains(type)));
        }

        /// <summary>
        /// The length of the chain of base classes; 0 for System.Object and interfaces.
        /// </summary>
        public int DepthOfInheritance(TypeDescriptor type)
        {
            return type.DepthOfInheritance;
        }

        /// <summary>
        /// SI = overridden methods * depth of inheritance / methods; 0 without methods.
        /// </summary>
        public double SpecializationIndex(TypeDescriptor type)
        {
            var methods = NumberOfMethods(type);
            return methods == 0 ? 0 : (double)NumberOfOverriddenMethods(type) * DepthOfInheritance(type) / methods;
        }

        public int NumberOfInstructions(TypeDescriptor type)
        {
            return MethodsOf(type).Sum(x => NumberOfInstructions(x));
        }

        public int CyclomaticComplexity(TypeDescriptor type)
        {
            return MethodsOf(type).Sum(x => CyclomaticComplexity(x));
        }

        private static IEnumerable<MemberDescriptor> MethodsOf(TypeDescriptor type)
        {
            return type.Members.Where(x => x.MemberType == MemberType.Method);
        }

        #endregion

        #region members

        public int NumberOfInstructions(MemberDescriptor member)
        {
            return Model.InstructionCache.GetInstructions(member).Count;
        }

        /// <summary>
        /// 1 + the number of branching instructions of the member.
        /// </summary>
        public int CyclomaticComplexity(MemberDescriptor member)
        {
            return 1 + Model.InstructionCache.GetInstructions(member).Count(x => InstructionCache.CyclomaticInstructions.Contains(x.OpCode));
        }

        /// <summary>
        /// The deepest nesting of branch scopes: each branch spans the code between it and its
        /// target, and a span counts as nested when another span holds it and ends after it (jumps
        /// to one join point are siblings, not nested). A jump over no instruction opens no span.
        /// </summary>
        public int NestingDepth(MemberDescriptor member)
        {
            var instructions = Model.InstructionCache.GetInstructions(member);
            var spans = instructions
                .Where(x => InstructionCache.NestingInstructions.Contains(x.OpCode) && x.Operand is long)
                .Select(x => Tuple.Create(Math.Min(x.Offset, (long)x.Operand), Math.Max(x.Offset, (long)x.Operand)))
                .Where(x => instructions.Any(y => x.Item1 < y.Offset && y.Offset < x.Item2))
                .Distinct()
                .OrderBy(x => x.Item1).ThenByDescending(x => x.Item2)
                .ToList();
            var depths = new int[spans.Count];
            for (var i = 0; i < spans.Count; i++)
            {
                depths[i] = 1;
                for (var j = 0; j < i; j++)
                {
                    if (spans[j].Item1 <= spans[i].Item1 && spans[i].Item2 < spans[j].Item2)
                        depths[i] = Math.Max(depths[i], depths[j] + 1);
                }
            }
            return depths.Length == 0 ? 0 : depths.Max();
        }

        public int NumberOfVariables(MemberDescriptor member)
        {
            return member.VariableCount;
        }

        public int NumberOfParameters(MemberDescriptor member)
        {
            return member.ParameterCount;
        }

        #endregion
    }
}
