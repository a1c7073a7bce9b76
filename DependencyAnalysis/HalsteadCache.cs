/*
 * Computes Halstead counts (distinct and total operators and operands) for members, types,
 * submodules, modules and projects of a dependency model, and memoizes the results per descriptor.
 * GetCacheEntry picks a builder by descriptor kind. Member entries come from scanning that
 * member's instructions. Every larger scope gathers its types and aggregates them through
 * CreateEntryForTypes, which fetches member entries back through GetCacheEntry. Operators are a
 * fixed opcode set plus modifier and visibility flags; operands are instructions in the
 * instruction cache's field, method and local opcode sets, referenced descriptors and variable
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis
{
    public class HalsteadCache
    {
        /// <summary>
        /// Guards _cache. The lock is re-entered on the same thread when CreateEntryForTypes asks
        /// GetCacheEntry for member entries, which a C# lock allows.
        /// </summary>
        private readonly object _lockCache = new object();
        /// <summary>
        /// Entries are added on the first request for a descriptor and are not removed by the code
        /// here.
        /// </summary>
        private readonly IDictionary<IDescriptor, HalsteadEntry> _cache = new Dictionary<IDescriptor, HalsteadEntry>();

        /// <summary>
        /// Returns the same dictionary instance the cache writes to, not a copy.
        /// </summary>
        public IDictionary<IDescriptor, HalsteadEntry> Cache
        {
            get { return _cache; }
        }

        /// <summary>
        /// Opcodes that count as operators. Calli, Callvirt and Ldvirtftn are not listed because
        /// both scanners map them to Call or Ldftn before the lookup; Ret is tested separately
        /// against the member signature.
        /// </summary>
        public static readonly ISet<OperationCode> OperatorInstructions = new HashSet<OperationCode>
        {
            // algebraic
            OperationCode.And, OperationCode.Or, OperationCode.Mul, OperationCode.Mul_Ovf, OperationCode.Div, OperationCode.Mul_Ovf_Un, OperationCode.Div_Un, OperationCode.Add, OperationCode.Add_Ovf, OperationCode.Add_Ovf_Un, OperationCode.Sub, OperationCode.Sub_Ovf, OperationCode.Sub_Ovf_Un, OperationCode.Xor,
            // bitwise
            OperationCode.And, OperationCode.Or,
            // control flow
            OperationCode.Br_S, OperationCode.Brfalse_S, OperationCode.Br, OperationCode.Brfalse, OperationCode.Brtrue, OperationCode.Brtrue_S, OperationCode._Catch, OperationCode.Leave, OperationCode.Leave_S, OperationCode.Bne_Un, OperationCode.Bne_Un_S,
            // call
            OperationCode.Call, OperationCode.Throw, OperationCode.Endfinally, OperationCode.Sizeof, OperationCode.Rethrow, OperationCode.Newobj,
            // function pointer
            OperationCode.Ldftn, OperationCode.Tail_,
            // object model
            OperationCode.Castclass, OperationCode._Catch, OperationCode.Newarr,
            OperationCode.Box, OperationCode.Unbox, OperationCode.Unbox_Any, OperationCode.Isinst, OperationCode.Initobj, OperationCode.Ldtoken,
            // debugger
            OperationCode.Break
        };

        /// <summary>
        /// Returns the stored entry, or builds one by descriptor kind and stores it. Project
        /// entries are rebuilt on each call because that branch does not write to _cache. Any other
        /// descriptor kind throws ArgumentException.
        /// </summary>
        public HalsteadEntry GetCacheEntry(IDescriptor descriptor, IDependencyModel model)
        {
            lock (_lockCache)
            {
                var instructionCache = model.InstructionCache;

                // check if there is already a cache entry for this descriptor
                if (_cache.ContainsKey(descriptor))
                {
                    return _cache[descriptor];
                }
                else if (descriptor is MemberDescriptor)
                {
                    var entry = CreateMemberEntry((MemberDescriptor)descriptor, instructionCache, model);
                    _cache[descriptor] = entry;
                    return entry;
                }
                else if (descriptor is TypeDescriptor)
                {
                    var entry = CreateEntryForTypes(new[] { (TypeDescriptor)descriptor }, instructionCache, model);
                    _cache[descriptor] = entry;
                    return entry;
                }
                else if (descriptor is SubmoduleDescriptor)
                {
                    var entry = CreateSubmoduleEntry((SubmoduleDescriptor)descriptor, model);
                    _cache[descriptor] = entry;
                    return entry;
                }
                else if (descriptor is ModuleDescriptor)
                {
                    var entry = CreateModuleEntry((ModuleDescriptor)descriptor, model);
                    _cache[descriptor] = entry;
                    return entry;
                }
                else if (descriptor is ProjectDescriptor)
                {
                    var project = (ProjectDescriptor)descriptor;

                    var relevantTypes = new List<TypeDescriptor>();
                    // With no modules the type list stays empty and the result is aggregated from
                    // nothing.
                    if (project.Modules != null)
                    {
                        foreach (var module in project.Modules)
                        {
                            var submodules = module.Submodules.ToArray();
                            foreach (var submodule in submodules)
                            {
                                // Interfaces and descriptive types are left out here, as in
                                // CreateModuleEntry.
                                relevantTypes.AddRange(submodule.Types.Where(
                                    x => x.AbstractionType != AbstractionType.Interface && x.AbstractionType != AbstractionType.Descriptive));
                            }
                        }
                    }

                    return CreateEntryForTypes(relevantTypes, model.InstructionCache, model);
                }
                else
                {
                    throw new ArgumentException("descriptor");
                }
            }
        }

        /// <summary>
        /// Aggregates all non-interface, non-descriptive types of every submodule of the module.
        /// </summary>
        private HalsteadEntry CreateModuleEntry(ModuleDescriptor module, IDependencyModel model)
        {
            var submodules = module.Submodules.ToArray();
            var relevantTypes = new List<TypeDescriptor>();
            foreach (var submodule in submodules)
            {
                relevantTypes.AddRange(submodule.Types.Where(
                    x => x.AbstractionType != AbstractionType.Interface && x.AbstractionType != AbstractionType.Descriptive));
            }

            return CreateEntryForTypes(relevantTypes, model.InstructionCache, model);
        }

        private HalsteadEntry CreateSubmoduleEntry(SubmoduleDescriptor submodule, IDependencyModel model)
        {
            // Unlike the module and project scopes, interfaces are kept here; only descriptive
            // types are dropped.
            var relevantTypes = submodule.Types.Where(x => x.AbstractionType != AbstractionType.Descriptive).ToArray();

            return CreateEntryForTypes(relevantTypes, model.InstructionCache, model);
        }

        /// <summary>
        /// Totals are summed from per-type counts and cached member entries. Distinct counts are
        /// rebuilt from sets across all the types, so something shared by two types is counted
        /// once. Two public types thus give one Public operator, not two.
        /// </summary>
        private HalsteadEntry CreateEntryForTypes(IList<TypeDescriptor> types, InstructionCache instructionCache, IDependencyModel model)
        {
            var entry = new HalsteadEntry();

            var accessedDescriptors = new HashSet<IDescriptor>();
            var usedInstructions = new HashSet<OperationCode>();

            // Scratch descriptor that ORs together the modifiers of all types and members, so each
            // flag adds at most one distinct operator.
            var classModifiers = new MemberDescriptor();

            bool hasInheritance = false;
            bool hasUnassignedSubmodule = false;

            int totalVariables = 0;

            foreach (var type in types)
            {
                // Type-reference members hold no code of their own and are skipped.
                var members = type.Members.Where(x => x.MemberType != MemberType.TypeReference).ToArray();

                classModifiers.Visibility |= type.Visibility;
                if (type.AbstractionType == AbstractionType.Static)
                {
                    classModifiers.IsStatic = true;
                }
                if (type.AbstractionType == AbstractionType.Abstract)
                {
                    classModifiers.IsAbstract = true;
                }

                // Each type's own modifiers add to the total operators for every type, even where
                // they repeat.
                entry.TotalOperators += CountAccessors(type);
                // A type with base types adds one operator, plus one operand per inherited type;
                // each inherited type joins the distinct-operand set once.
                int countTypes = type.InheritedTypes == null ? 0 : type.InheritedTypes.Count;
                bool typeHasInheritance = countTypes > 0;
                if (typeHasInheritance)
                {
                    entry.TotalOperators++;
                    foreach (var inheritedType in type.InheritedTypes)
                    {
                        entry.TotalOperands++;
                        if (!accessedDescriptors.Contains(inheritedType))
                        {
                            accessedDescriptors.Add(inheritedType);
                        }
                    }
                }
                hasInheritance |= typeHasInheritance;

                // A type whose submodule has an empty or null name adds one operator, and the flag
                // adds one distinct operator.
                bool isUnassigned = type.Submodule != null && string.IsNullOrEmpty(type.Submodule.Name);
                entry.TotalOperators += isUnassigned ? 1 : 0;
                hasUnassignedSubmodule |= isUnassigned;

                foreach (var member in members)
                {
                    // Re-enters GetCacheEntry under the held lock. Only the member totals are
                    // summed here; its distinct counts are recomputed from the sets below.
                    var subEntry = GetCacheEntry(member, model);
                    entry.TotalOperands += subEntry.TotalOperands;
                    entry.TotalOperators += subEntry.TotalOperators;

                    if (model.DependenciesPerMemberOut.ContainsKey(member))
                    {
                        var externals = model.DependenciesPerMemberOut[member];
                        // Outgoing dependency targets become distinct operands; a target shared by
                        // several members is added once.
                        var newExternals = externals.Where(x => !accessedDescriptors.Contains(x.Target)).ToList();
                        newExternals.ForEach(x => accessedDescriptors.Add(x.Target));
                    }

                    classModifiers.Visibility |= member.Visibility;
                    classModifiers.IsStatic |= member.IsStatic;
                    classModifiers.IsAbstract |= member.IsAbstract;
                    classModifiers.IsOverride |= member.IsOverride;

                    totalVariables += member.VariableCount;

                    var instructions = instructionCache.GetInstructions(member);

                    foreach (var instruction in instructions)
                    {
                        var operationCode = instruction.OpCode;
                        // Same opcode grouping as CreateMemberEntry, so Callvirt and Call are one
                        // distinct operator in both places.
                        if (operationCode == OperationCode.Calli || operationCode == OperationCode.Callvirt)
                        {
                            operationCode = OperationCode.Call;
                        }
                        else
                        {
                            if (operationCode == OperationCode.Ldvirtftn)
                                operationCode = OperationCode.Ldftn;
                        }

                        // Ret counts only when the member's signature does not start with Void.
                        if (OperatorInstructions.Contains(operationCode)
                            || (operationCode == OperationCode.Ret && !member.Signature.StartsWith("Void")))
                        {
                            if (!usedInstructions.Contains(operationCode))
                            {
                                usedInstructions.Add(operationCode);
                            }
                        }
                    }
                }
            }

            // Snapshot of type-reference targets taken before the types themselves are added, used
            // to skip a type that is already present through such a reference.
            var accessedTypes = accessedDescriptors
                .Where(x => (x is MemberDescriptor) && ((MemberDescriptor)x).MemberType == MemberType.TypeReference)
                .Select(x => (MemberDescriptor)x).ToArray(); // avoid multiple references

            // Every type adds one operand, and one more if it has a submodule. The submodule joins
            // the distinct set once.
            foreach (var type in types)
            {
                if (type.Submodule != null)
                {
                    entry.TotalOperands++;
                    if (!accessedDescriptors.Contains(type.Submodule))
                    {
                        accessedDescriptors.Add(type.Submodule);
                    }
                }

                entry.TotalOperands++;
                if (!accessedDescriptors.Contains(type))
                {
                    if (!accessedTypes.Any(x => Equals(x.ImplementingType, type)))
                    {
                        accessedDescriptors.Add(type);
                    }
                }
            }


            // Example: two public types, one with a base type, using only Call and Add: 2 distinct
            // opcodes + 1 for Public + 1 for inheritance = 4, with no unassigned submodule.
            entry.DistinctOperators = usedInstructions.Count
                      + CountAccessors(classModifiers)
                      + (hasInheritance ? 1 : 0)
                      + (hasUnassignedSubmodule ? 1 : 0);
            // Variable counts are summed per member, so variables add to distinct operands even
            // though they are not in the set.
            entry.DistinctOperands = accessedDescriptors.Count + totalVariables;

            return entry;
        }

        /// <summary>
        /// Counts one member from its instructions. Example: a public static member whose signature
        /// does not start with Void and whose instructions are Callvirt, Call, Add, Ret gives 4
        /// operator instructions, 3 distinct opcodes (Call, Add, Ret) and 2 accessors. That is
        /// TotalOperators 6 and DistinctOperators 5.
        /// </summary>
        private HalsteadEntry CreateMemberEntry(MemberDescriptor member, InstructionCache instructionCache, IDependencyModel model)
        {
            var entry = new HalsteadEntry();

            // Type references and members of descriptive types yield an all-zero entry.
            if (member.MemberType == MemberType.TypeReference || member.ImplementingType.AbstractionType == AbstractionType.Descriptive)
            {
                return entry;
            }

            var usedInstructions = new HashSet<OperationCode>();

            int operandMethod = 0, operatorMethod = 0;

            var instructions = instructionCache.GetInstructions(member);
            int countExternals = 0;
            // Members without outgoing dependencies contribute no external operands.
            if (model.DependenciesPerMemberOut.ContainsKey(member))
            {
                countExternals = model.DependenciesPerMemberOut[member].Count;
            }

            foreach (var instruction in instructions)
            {
                var operationCode = instruction.OpCode;
                // beware the grouping of specific instruction codes
                if (operationCode == OperationCode.Calli || operationCode == OperationCode.Callvirt)
                {
                    operationCode = OperationCode.Call;
                }
                else if (operationCode == OperationCode.Ldvirtftn)
                {
                    operationCode = OperationCode.Ldftn;
                }

                if (OperatorInstructions.Contains(operationCode) ||
                    (operationCode == OperationCode.Ret && !member.Signature.StartsWith("Void")))
                {
                    operatorMethod++;

                    if (!usedInstructions.Contains(operationCode))
                    {
                        usedInstructions.Add(operationCode);
                    }
                }

                // The operator and operand checks are independent, so one instruction can raise
                // both counters.
                if (InstructionCache.FieldOpCodes.Contains(operationCode)
                        || InstructionCache.MethodOpCodes.Contains(operationCode)
                        || InstructionCache.LocalOpCodes.Contains(operationCode))
                {
                    operandMethod++;
                }
            }

            int accessors = CountAccessors(member);
            entry.TotalOperators = operatorMethod + accessors;
            entry.TotalOperands = operandMethod;
            entry.DistinctOperators = usedInstructions.Count + accessors;
            // Distinct operands are the member's variables plus the number of outgoing dependency
            // entries, not the operand instructions.
            entry.DistinctOperands = member.VariableCount + countExternals;

            return entry;
        }

        /// <summary>
        /// Counts all used accessors.
        /// </summary>
        private int CountAccessors(MemberDescriptor member)
        {
            int retval = 0;

            if (member.IsAbstract)
                retval += 1;
            if (member.IsStatic)
                retval += 1;
            if (member.IsOverride)
                retval += 1;
            // Each visibility bit is tested on its own, so a combined Protected and Internal
            // visibility adds 2.
            if ((member.Visibility & NodeVisibility.Private) == NodeVisibility.Private)
                retval += 1;
            if ((member.Visibility & NodeVisibility.Public) == NodeVisibility.Public)
                retval += 1;
            if ((member.Visibility & NodeVisibility.Protected) == NodeVisibility.Protected)
                retval += 1;
            if ((member.Visibility & NodeVisibility.Internal) == NodeVisibility.Internal)
                retval += 1;

            return retval;
        }

        /// <summary>
        /// Same scheme as the member variant, plus one for an Interface abstraction. Example: a
        /// public abstract type scores 2.
        /// </summary>
        private int CountAccessors(TypeDescriptor type)
        {
            int retval = 0;
            // abstraction
            if ((type.AbstractionType & AbstractionType.Abstract) == AbstractionType.Abstract)
                retval += 1;
            if ((type.AbstractionType & AbstractionType.Static) == AbstractionType.Static)
                retval += 1;
            if ((type.AbstractionType & AbstractionType.Interface) == AbstractionType.Interface)
                retval += 1;

            // visibility
            if ((type.Visibility & NodeVisibility.Private) == NodeVisibility.Private)
                retval += 1;
            if ((type.Visibility & NodeVisibility.Public) == NodeVisibility.Public)
                retval += 1;
            if ((type.Visibility & NodeVisibility.Protected) == NodeVisibility.Protected)
                retval += 1;
            if ((type.Visibility & NodeVisibility.Internal) == NodeVisibility.Internal)
                retval += 1;

            return retval;
        }
    }
}
