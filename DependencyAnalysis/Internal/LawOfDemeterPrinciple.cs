/*
 * Detects chained calls, where a method calls something on the result of another call.
 * SearchForConcatenatedCalls walks each member's instructions from the InstructionCache. It counts
 * the values loaded since the last call and keeps a stack of chain links, and any other kind of
 * instruction breaks the chain. Loads of fields declared outside the member's type are treated
 * like calls, so a foreign field read can form a link. Calls on friendly targets, calls fed by too
 * many loads, and a data-object access that would open a chain are ignored. The first two-link
 * chain of each member is recorded and mapped to the descriptors of its calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Internal
{
    public static class LawOfDemeterPrinciple
    {
        /// <summary>
        /// Opcodes that only push a value: arguments, constants, strings, null, locals, fields and
        /// function pointers. Field loads count as plain loads only for the member's own fields, as
        /// IsLoadingOpCode checks.
        /// </summary>
        private static readonly HashSet<OperationCode> LoadingOpCodes = new HashSet<OperationCode>
            {
                OperationCode.Ldarg,
                OperationCode.Ldarg_0,
                OperationCode.Ldarg_1,
                OperationCode.Ldarg_2,
                OperationCode.Ldarg_3,
                OperationCode.Ldarg_S,
                OperationCode.Ldarga,
                OperationCode.Ldarga_S,
                OperationCode.Ldc_I4,
                OperationCode.Ldc_I4_0,
                OperationCode.Ldc_I4_1,
                OperationCode.Ldc_I4_2,
                OperationCode.Ldc_I4_3,
                OperationCode.Ldc_I4_4,
                OperationCode.Ldc_I4_5,
                OperationCode.Ldc_I4_6,
                OperationCode.Ldc_I4_7,
                OperationCode.Ldc_I4_8,
                OperationCode.Ldc_I4_M1,
                OperationCode.Ldc_I4_S,
                OperationCode.Ldc_I8,
                OperationCode.Ldc_R4,
                OperationCode.Ldc_R8,
                OperationCode.Ldfld,
                OperationCode.Ldflda,
                OperationCode.Ldftn,
                OperationCode.Ldstr,
                OperationCode.Ldsfld,
                OperationCode.Ldsflda,
                OperationCode.Ldloc,
                OperationCode.Ldloc_0,
                OperationCode.Ldloc_1,
                OperationCode.Ldloc_2,
                OperationCode.Ldloc_3,
                OperationCode.Ldloc_S,
                OperationCode.Ldloca,
                OperationCode.Ldloca_S,
                OperationCode.Ldnull
            };

        /// <summary>
        /// Methods declared by these types may be called on any result without counting as a chain
        /// link.
        /// </summary>
        private static readonly HashSet<Type> CommonTypes = new HashSet<Type>
            {
                typeof (Type),
                typeof (object),
                typeof (string),
                typeof (int),
                typeof (long),
                typeof (byte),
                typeof (short),
                typeof (ulong),
                typeof (uint),
                typeof (ushort)
            };

        public static IDictionary<MemberDescriptor, IEnumerable<MemberDescriptor>> SearchForConcatenatedCalls(
            ICollection<IDescriptor> members, InstructionCache instructionCache)
        {
            var concatenatedMembers = new Dictionary<MemberDescriptor, IEnumerable<MemberDescriptor>>();

            // The foreach casts each element to MemberDescriptor, so the collection must hold only
            // member descriptors.
            foreach (MemberDescriptor member in members)
            {
                Type type = member.ImplementingType.Type;
                IList<Instruction> instructions = instructionCache.GetInstructions(member);
                var callStack = new Stack<Instruction>();
                // paramCounter counts the values pushed since the last call, and callStack holds
                // the chain links found so far.
                int paramCounter = 0;

                foreach (Instruction instruction in instructions)
                {
                    if (instruction.OpCode == OperationCode.Castclass)
                        continue; //because [Ldfld][Castclass][?????] should be interpreted as [Ldfld][?????]

                    if (IsLoadingOpCode(type, instruction))
                    {
                        // Loading an own field replaces the object on the stack with the field.
                        if (instruction.OpCode != OperationCode.Ldfld && instruction.OpCode != OperationCode.Ldflda)
                        {
                            paramCounter++;
                        }
                        continue;
                    }

                    if (!IsCallingOperationCode(instruction.OpCode))
                    {
                        // Any other instruction, such as a store or arithmetic, means the next
                        // call does not work directly on the previous result, so the chain
                        // restarts.
                        callStack.Clear();
                        paramCounter = 0;
                        continue;
                    }

                    // A foreign field load has a FieldInfo operand, so methodInfo is null and the
                    // count check is skipped. For an instance method with one parameter, the
                    // receiver plus the argument allow two loads. Three loads before it make the
                    // call skip, and the stack is not cleared.
                    var methodInfo = instruction.OperandNonSerialized as MethodBase;
                    // The call takes the loads before it, whether or not it counts toward a chain.
                    var loads = paramCounter;
                    paramCounter = 0;
                    // More values were loaded than the call takes with its receiver, so the chain
                    // is not built on the previous call's result.
                    if ((methodInfo != null) && methodInfo.GetParameters().Length + (methodInfo.IsStatic ? 0 : 1) < loads)
                        continue; // because the call uses outher variables as its parameters

                    if (IsOperandOfFriendlyType(type, instruction.OperandNonSerialized))
                        continue;

                    if (callStack.Count == 0 && IsOperandDataObject(instruction.OperandNonSerialized))
                        continue; // because its a PropertyGet

                    // Example: ldloc a, callvirt B(), callvirt C() on types that are not friendly.
                    // B is pushed after one load, C after none, and the second push records the
                    // chain.
                    callStack.Push(instruction);
                    paramCounter = 0;

                    if (callStack.Count > 1)
                    {
                        // The walk of this member stops at its first chain, so each member
                        // contributes at most one entry.
                        concatenatedMembers.Add(member, InstructionsToMembers(callStack));
                        break;
                    }
                }
            }

            return concatenatedMembers;
        }

        private static IEnumerable<MemberDescriptor> InstructionsToMembers(IEnumerable<Instruction> instructions)
        {
            // A stack enumerates from its top, so the last call of the chain comes first. Select
            // is lazy, so descriptors are built only when the result is enumerated.
            return instructions.Select(
                instruction => DescriptorBuilder.BuildMemberDescriptor(instruction.OperandNonSerialized as MemberInfo));
        }

        private static bool IsLoadingOpCode(Type type, Instruction instruction)
        {
            // IsAssignableFrom(type) holds when the field's declaring type is the member's type or
            // one it derives from, so only those field loads count as plain loads. Opcodes with
            // other operands go straight to the set lookup.
            var fieldInfo = instruction.OperandNonSerialized as FieldInfo;
            if ((fieldInfo != null) && (fieldInfo.DeclaringType != null) &&
                (!fieldInfo.DeclaringType.IsAssignableFrom(type)))
                return false; // because Load is not from members own field

            return LoadingOpCodes.Contains(instruction.OpCode);
        }

        private static bool IsOperandOfFriendlyType(Type type, object operand)
        {
            var methodInfo = operand as MethodBase;
            if (methodInfo == null) return false;

            Type methodType = methodInfo.DeclaringType;
            // Static calls, calls into the member's own type or its bases and interfaces, and
            // calls on CommonTypes are never chain links. A field operand is not a MethodBase, so
            // foreign field loads are never friendly.
            return methodInfo.IsStatic || (methodType != null && (methodType.IsAssignableFrom(type) || CommonTypes.Contains(methodType)));
        }

        private static bool IsOperandDataObject(object operand)
        {
            var memberInfo = operand as MemberInfo;
            MemberDescriptor memberDescriptor = DescriptorBuilder.BuildMemberDescriptor(memberInfo);
            // The test is on the type that the built descriptor names as implementing the operand
            // member, not on the value the member returns.
            return memberDescriptor.ImplementingType.IsDataObject;
        }

        private static bool IsCallingOperationCode(OperationCode opCode)
        {
            // Ldfld and Ldflda appear here so that loads of foreign fields, which IsLoadingOpCode
            // rejects, act as chain links. Loads of the member's own fields are consumed earlier
            // as plain loads.
            return opCode == OperationCode.Call || opCode == OperationCode.Calli || opCode == OperationCode.Callvirt ||
                   opCode == OperationCode.Ldfld || opCode == OperationCode.Ldflda;
        }
    }
}
