/*
 * Reports methods that break substitutability with their base member. SelectViolatingMembers pairs
 * each method with the first inherited member of the same signature. It yields the method when it
 * hides that member, or when it overrides a non-abstract one and MemberViolatesPrinciple finds a
 * breach. That check runs through five tests in order, and the first hit decides: no dependency on
 * the base member, a return before the base call, a modified inherited field, a changed return
 * value, and exception types the base does not throw. Dependencies come from
 * Model.DependenciesPerMemberOut and IL from Model.InstructionCache, so the model must be filled
 * before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Internal
{
    public class LiskovSubstitutionPrinciple
    {
        /// <summary>
        /// Supplies the outgoing dependencies per member and the instruction cache that every check
        /// reads from.
        /// </summary>
        public IDependencyModel Model { get; set; }

        public LiskovSubstitutionPrinciple(IDependencyModel model)
        {
            Model = model;
        }

        public IEnumerable<MemberDescriptor> SelectViolatingMembers(IEnumerable<MemberDescriptor> members)
        {
            // The result is an iterator, so the model is read only as the caller enumerates.
            foreach (MemberDescriptor member in members)
            {
                // Constructors share the signature of the base constructor but neither hide nor
                // override it.
                if (member.MemberType != MemberType.Method || member.Name == ".ctor" || member.Name == ".cctor")
                {
                    continue;
                }

                MemberDescriptor overriddenMember = FindOverriddenMember(member);

                bool memberIsOverride = (overriddenMember != null);
                if (!memberIsOverride)
                {
                    continue;
                }

                // A matching base signature without override or interface definition means the
                // method hides the base member; implementing an interface member hides nothing.
                bool methodNotOverridden = !member.IsOverride && !member.IsDefinedByInterface
                                           && overriddenMember.ImplementingType.AbstractionType != AbstractionType.Interface;
                // The two yields require opposite values of member.IsOverride, so a member is
                // reported at most once.
                if (methodNotOverridden)
                {
                    yield return member;
                }

                bool methodOverriddenButNotOriginallyAbstract = (member.IsOverride && !member.IsDefinedByInterface
                                                                 && !overriddenMember.IsAbstract);
                // Overrides of abstract members have no base behaviour to keep, and
                // interface-defined members are left out here.
                if (!methodOverriddenButNotOriginallyAbstract)
                {
                    continue;
                }

                if (MemberViolatesPrinciple(member, overriddenMember))
                {
                    yield return member;
                }
            }
        }

        private bool MemberViolatesPrinciple(MemberDescriptor member, MemberDescriptor overriddenMember)
        {
            // This test reads only the dependency graph, before any IL is read. It is true when no
            // outgoing dependency targets the overridden member.
            bool forgotToCallBaseClass = Model.DependenciesPerMemberOut[member].All(
                x => !Equals(x.Target, overriddenMember));

            if (forgotToCallBaseClass)
            {
                return true;
            }

            IList<Instruction> memberInstructions = Model.InstructionCache.GetInstructions(member);
            long indexBaseCall = FindBaseCallIndex(overriddenMember, memberInstructions);
            long indexFirstReturn = FindFirstReturnIndex(memberInstructions);

            // Both values are IL offsets, or long.MaxValue when absent. With a ret at 0x1A and the
            // base call at 0x20 this is true. A base call that is never found also lets any return
            // come first.
            bool callingBaseAfterReturn = (indexFirstReturn < indexBaseCall);
            if (callingBaseAfterReturn)
            {
                return true;
            }

            if (ModifiesBaseField(member, overriddenMember, Model.InstructionCache))
            {
                return true;
            }

            // Void methods are recognised by their signature text and skip this test. The
            // base-call offset is passed on so the base call's result can be followed.
            bool returnValueIsChanged = (!member.Signature.StartsWith("Void ")
                                         && ReturnValueIsChanged(memberInstructions, indexBaseCall));
            if (returnValueIsChanged)
            {
                return true;
            }

            if (MemberThrowsNewExceptionType(member, overriddenMember))
            {
                return true;
            }
            return false;
        }

        private bool MemberThrowsNewExceptionType(MemberDescriptor member, MemberDescriptor overriddenMember)
        {
            // Exception types are gathered from the constructors called by each method and by the
            // methods it calls directly.
            var baseExceptions = new HashSet<Type>();
            var currentExceptions = new HashSet<Type>();
            AddExceptionsToSet(overriddenMember, baseExceptions, true);
            AddExceptionsToSet(member, currentExceptions, true);

            // A type is acceptable when some base exception type is assignable from it. A base
            // ArgumentException permits ArgumentNullException but not InvalidOperationException. A
            // base that throws nothing permits none.
            return currentExceptions.Any(
                currentException => !baseExceptions.Any(
                    x => x.IsAssignableFrom(currentException))
                );
        }

        private void AddExceptionsToSet(MemberDescriptor member, HashSet<Type> exceptions, bool includeCalls)
        {
            foreach (DependencyDescriptor dependency in Model.DependenciesPerMemberOut[member])
            {
                MemberDescriptor target = dependency.Target;
                // Calling an exception constructor is taken as throwing that type, and the
                // constructor itself is not stepped into.
                if (target.Name == ".ctor" && typeof (Exception).IsAssignableFrom(target.ImplementingType.Type))
                {
                    exceptions.Add(target.ImplementingType.Type);
                    continue;
                }

                //step into member calls
                bool navigateToCalledMethods = (includeCalls && dependency.Target.MemberType == MemberType.Method &&
                                                member.Signature != dependency.Target.Signature);
                // Only one level of calls is followed, because the recursion passes includeCalls
                // false. Targets with the member's own signature, such as the base method of an
                // override, are not entered, so the base's exceptions do not leak into the
                // override's set.
                if (!navigateToCalledMethods)
                {
                    continue;
                }

                AddExceptionsToSet(dependency.Target, exceptions, false);
            }
        }

        private static bool ReturnValueIsChanged(IEnumerable<Instruction> instructions, long indexBaseCall)
        {
            // Despite its name, the set holds the indices of locals that carry the base call's
            // result.
            var nonBaseReturns = new HashSet<int>();
            Instruction lastInstruction = null;

            foreach (Instruction instruction in instructions)
            {
                // Nops are skipped so that lastInstruction is the previous instruction that is not
                // a nop.
                if (instruction.OpCode == OperationCode.Nop)
                {
                    continue;
                }

                // A ret right after the base call returns its result unchanged and passes.
                if (instruction.OpCode == OperationCode.Ret && lastInstruction != null &&
                    lastInstruction.Offset != indexBaseCall)
                {
                    if (InstructionCache.ArithmethicInstructions.Contains(lastInstruction.OpCode) ||
                        InstructionCache.TypeOpCodes.Contains(lastInstruction.OpCode))
                        return true;

                    if (InstructionCache.MethodOpCodes.Contains(lastInstruction.OpCode))
                    {
                        var info = lastInstruction.OperandNonSerialized as MethodInfo;
                        if (info != null && info.ReturnType != typeof (void))
                            return true;
                    }

                    // GetLoadLocIndex yields ushort.MaxValue for anything but an ldloc, and that
                    // value is never added to the set. Returning an argument, a constant or a
                    // field therefore counts as changed.
                    if (!nonBaseReturns.Contains(GetLoadLocIndex(lastInstruction, instruction)))
                    {
                        return true;
                    }
                }
                ushort storeLocIndex = GetStoreLocIndex(instruction.OpCode, instruction);

                if (lastInstruction != null)
                {
                    // Example: call Base, stloc.0, ldloc.0, stloc.1, ldloc.1, ret adds local 0,
                    // then local 1, and the final ret passes.
                    if (lastInstruction.Offset == indexBaseCall)
                    {
                        // The instruction after the base call stores its result. A non-store here
                        // tracks no local.
                        if (storeLocIndex != ushort.MaxValue)
                            nonBaseReturns.Add(storeLocIndex);
                    }
                    else
                    {
                        ushort loadLocIndex = GetLoadLocIndex(lastInstruction, instruction);
                        if ((loadLocIndex != ushort.MaxValue) && (storeLocIndex != ushort.MaxValue) &&
                            nonBaseReturns.Contains(loadLocIndex))
                        {
                            nonBaseReturns.Add(storeLocIndex);
                        }
                    }
                }
                lastInstruction = instruction;
            }
            return false;
        }

        /// <summary>
        /// Maps the ldloc forms to their local index, and anything else to ushort.MaxValue. The
        /// long forms read the index from the LocalVariableInfo operand.
        /// </summary>
        private static ushort GetLoadLocIndex(Instruction lastInstruction, Instruction instruction)
        {
            ushort loadLocIndex = ushort.MaxValue;
            switch (lastInstruction.OpCode)
            {
                case OperationCode.Ldloc_0:
                    loadLocIndex = 0;
                    break;
                case OperationCode.Ldloc_1:
                    loadLocIndex = 1;
                    break;
                case OperationCode.Ldloc_2:
                    loadLocIndex = 2;
                    break;
                case OperationCode.Ldloc_3:
                    loadLocIndex = 3;
                    break;
                case OperationCode.Ldloc:
                case OperationCode.Ldloc_S:
                    loadLocIndex = (ushort) ((LocalVariableInfo) lastInstruction.OperandNonSerialized).LocalIndex;
                    break;
            }
            return loadLocIndex;
        }

        /// <summary>
        /// Same mapping as GetLoadLocIndex, applied to the stloc forms of the current instruction.
        /// </summary>
        private static ushort GetStoreLocIndex(OperationCode currentOpCode, Instruction instruction)
        {
            ushort storeLocIndex = ushort.MaxValue;
            switch (currentOpCode)
            {
                case OperationCode.Stloc_0:
                    storeLocIndex = 0;
                    break;
                case OperationCode.Stloc_1:
                    storeLocIndex = 1;
                    break;
                case OperationCode.Stloc_2:
                    storeLocIndex = 2;
                    break;
                case OperationCode.Stloc_3:
                    storeLocIndex = 3;
                    break;
                case OperationCode.Stloc:
                case OperationCode.Stloc_S:
                    storeLocIndex = (ushort) ((LocalVariableInfo) instruction.OperandNonSerialized).LocalIndex;
                    break;
            }
            return storeLocIndex;
        }

        private bool ModifiesBaseField(MemberDescriptor member, MemberDescriptor overriddenMember, InstructionCache instructionCache)
        {
            IList<Instruction> instructions = instructionCache.GetInstructions(member);
            IList<TypeDescriptor> inheritedTypes = member.ImplementingType.InheritedTypes;
            // Collects descriptors of the methods this member calls that are declared on an
            // inherited type, leaving out the overridden member.
            List<MemberDescriptor> memberDescriptors = instructions.Where(instruction =>
                                                                              InstructionCache.MethodOpCodes.Contains(
                                                                                  instruction.OpCode) && instruction.OperandNonSerialized is MemberInfo)
                                                                   .Select(
                                                                       instruction =>
                                                                       DescriptorBuilder.BuildMemberDescriptor(
                                                                           (MemberInfo) instruction.OperandNonSerialized))
                                                                   .Where(memberDescriptor => inheritedTypes.Contains(
                                                                       memberDescriptor.ImplementingType)
                                                                       && !Equals(memberDescriptor, overriddenMember))
                                                                   .ToList();


            // The member itself is checked along with the inherited methods it calls, other than
            // the overridden one, whose own behaviour the override keeps.
            memberDescriptors.Add(member);
            // The combined list is checked against the inherited types, and a true result is
            // reported as a violation.
            return Methodenreinheit.MethodModifiesField(instructionCache, memberDescriptors,
                                                           inheritedTypes);
        }

        private static long FindFirstReturnIndex(IList<Instruction> instructions)
        {
            long indexFirstReturn = long.MaxValue;

            // Enumerable.Last throws on an empty list, so the member must have at least one
            // instruction.
            long lastInstructionOffset = instructions.Last().Offset;

            foreach (Instruction instruction in instructions)
            {
                if (instruction.OpCode == OperationCode.Ret || instruction.OpCode == OperationCode.Throw ||
                    instruction.OpCode == OperationCode.Rethrow)
                {
                    indexFirstReturn = instruction.Offset;
                    break;
                }

                if (!InstructionCache.NestingInstructions.Contains(instruction.OpCode))
                {
                    continue;
                }
                // A branch whose target is at or after the last instruction leaves the method, so
                // it counts as the first return. The operand must be a boxed long, because the
                // unboxing cast fails for any other type.
                var offset = (long) instruction.OperandNonSerialized;
                if (offset >= lastInstructionOffset)
                {
                    indexFirstReturn = instruction.Offset;
                    break;
                }
            }
            // long.MaxValue when the method never returns, throws or jumps to its end.
            return indexFirstReturn;
        }

        private static long FindBaseCallIndex(MemberDescriptor overriddenMember, IList<Instruction> instructions)
        {
            // long.MaxValue when the base member is never called, which puts any return in
            // MemberViolatesPrinciple before it.
            long indexOfBaseCall = long.MaxValue;
            foreach (Instruction instruction in instructions)
            {
                if (!InstructionCache.MethodOpCodes.Contains(instruction.OpCode))
                {
                    continue;
                }
                // The tail. prefix and calli name no method.
                var calledMethod = instruction.OperandNonSerialized as MethodBase;
                if (calledMethod == null)
                {
                    continue;
                }
                MemberDescriptor callDescriptor = DescriptorBuilder.BuildMemberDescriptor(calledMethod);

                if (!Equals(overriddenMember, callDescriptor))
                {
                    continue;
                }

                indexOfBaseCall = instruction.Offset;
                break;
            }
            return indexOfBaseCall;
        }

        private static MemberDescriptor FindOverriddenMember(MemberDescriptor member)
        {
            TypeDescriptor declaringType = member.ImplementingType;
            string methodSignature = member.Signature;

            // A type whose bases all lie outside the model has no inherited types.
            if (declaringType.InheritedTypes == null)
            {
                return null;
            }

            //find the overridden member
            foreach (TypeDescriptor inheritedType in declaringType.InheritedTypes)
            {
                // Inherited types are searched in list order and the first signature match wins,
                // so the order of InheritedTypes decides between several bases.
                IList<MemberDescriptor> methodDescriptors = inheritedType.Members;
                MemberDescriptor baseMethod =
                    methodDescriptors.FirstOrDefault(x => Equals(methodSignature, x.Signature));
                if (baseMethod != null)
                {
                    return baseMethod;
                }
            }
            return null;
        }
    }
}
