using System;
using System.Collections.Generic;

using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Internal
{
    /// <summary>
    /// Providing a list of instructions a method consists of this class
    /// tracks back instructions to find out where parameters and return
    /// values come from (source is s.th. which inserts them onto the
    /// evaluation stack). This procedure is performed on byte code level.
    /// </summary>
    public class PseudoStack
    {
        /// <summary>
        /// Gets all those instructions which consume values pushed onto the
        /// evaluation stack.
        /// </summary>
        public static readonly ICollection<OperationCode> ConsumingOpCodes =	// Removes stuff from evaluation stack
            new HashSet<OperationCode>
                {
                    OperationCode.Stloc,
                    OperationCode.Stloc_0,
                    OperationCode.Stloc_1,
                    OperationCode.Stloc_2,
                    OperationCode.Stloc_3,
                    OperationCode.Stloc_S,
                    OperationCode.Stfld,
                    OperationCode.Stsfld,
                    OperationCode.And,
                    OperationCode.Or,
                    OperationCode.Mul,
                    OperationCode.Mul_Ovf,
                    OperationCode.Div,
                    OperationCode.Mul_Ovf_Un,
                    OperationCode.Div_Un,
                    OperationCode.Add,
                    OperationCode.Add_Ovf,
                    OperationCode.Add_Ovf_Un,
                    OperationCode.Sub,
                    OperationCode.Sub_Ovf,
                    OperationCode.Sub_Ovf_Un,
                    OperationCode.Xor,
                    OperationCode.Pop
                };
        /// <summary>
        /// Gets all those instructions which push values onto the evaluation stack.
        /// </summary>
        public static readonly ICollection<OperationCode> ProducingOpCodes =	// Pushs stuff onto the evaluation stack
            new HashSet<OperationCode>
                {
                    OperationCode.Ldfld,
                    OperationCode.Ldflda,
                    OperationCode.Ldsfld,
                    OperationCode.Ldsflda,
                    OperationCode.Ldtoken,
                    OperationCode.Ldftn,
                    OperationCode.Ldloc,
                    OperationCode.Ldloc_0,
                    OperationCode.Ldloc_1,
                    OperationCode.Ldloc_2,
                    OperationCode.Ldloc_3,
                    OperationCode.Ldloc_S,
                    OperationCode.Ldloca,
                    OperationCode.Ldloca_S,
                    OperationCode.Ldarg,
                    OperationCode.Ldarg_0,
                    OperationCode.Ldarg_1,
                    OperationCode.Ldarg_2,
                    OperationCode.Ldarg_3,
                    OperationCode.Ldarg_S,
                    OperationCode.Ldarga,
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
                    OperationCode.Ldind_I,
                    OperationCode.Ldind_I1,
                    OperationCode.Ldind_I2,
                    OperationCode.Ldind_I4,
                    OperationCode.Ldind_I8,
                    OperationCode.Ldind_R4,
                    OperationCode.Ldind_R8,
                    OperationCode.Ldind_Ref,
                    OperationCode.Ldind_U1,
                    OperationCode.Ldind_U2,
                    OperationCode.Ldind_U4,
                    OperationCode.Ldlen,
                    OperationCode.Ldstr,
                    OperationCode.Ldnull,
                    OperationCode.Ldobj,
                    OperationCode.Ldvirtftn,
                    OperationCode.Newarr,
                    OperationCode.Newobj
                };
        /// <summary>
        /// Gets all those instructions which are used to load a value of an array.
        /// </summary>
        public static readonly ICollection<OperationCode> LoadElementOpCodes =
            new HashSet<OperationCode>
                {
                    OperationCode.Ldelem,
                    OperationCode.Ldelem_I,
                    OperationCode.Ldelem_I1,
                    OperationCode.Ldelem_I2,
                    OperationCode.Ldelem_I4,
                    OperationCode.Ldelem_I8,
                    OperationCode.Ldelem_R4,
                    OperationCode.Ldelem_R8,
                    OperationCode.Ldelem_U1,
                    OperationCode.Ldelem_U2,
                    OperationCode.Ldelem_U4,
                    OperationCode.Ldelema,
                    OperationCode.Ldelem_Ref
                 };
        /// <summary>
        /// Gets all those instructions which ares used to store a value in an array.
        /// </summary>
        public static readonly ICollection<OperationCode> StoreElementOpCodes =
            new HashSet<OperationCode>
                {
                    OperationCode.Stelem,
                    OperationCode.Stelem_I,
                    OperationCode.Stelem_I1,
                    OperationCode.Stelem_I2,
                    OperationCode.Stelem_I4,
                    OperationCode.Stelem_I8,
                    OperationCode.Stelem_R4,
                    OperationCode.Stelem_R8,
                    OperationCode.Stelem_Ref
                };

        /// <summary>
        /// Gets or sets all available instructions within codes stored within a method.
        /// </summary>
        public IList<Instruction> Instructions { get; set; }

        /// <summary>
        /// Tracks back from a call instruction to find out where the target is defined, the function is called on
        /// </summary>
        /// <param name="call">Instruction used for calling a method, setting a value to an array or a field or similar.</param>
        /// <returns>Instruction used to define target of previous call instruction.</returns>
        public Instruction TrackCallTarget(Instruction call)
        {
            // Find current location within method code
            int start = Instructions.IndexOf(call);
            // The call must be an element of Instructions, otherwise there is no position to walk
            // back from.
            if (start < 0)
                throw new ArgumentException();

            // Number of stack values still unaccounted for while walking backwards. When it
            // reaches zero, the instruction at hand pushed the wanted target.
            int count;// count of params to find
            if (InstructionCache.MethodOpCodes.Contains(call.OpCode))
            {
                // Return instruction itself if current instruction is a statc function call
                var mDescr = (MemberDescriptor)call.Operand;
                // A static call has no target instance on the stack, so the call itself stands for
                // the target.
                if (mDescr.IsStatic)
                    return call;

                // Calculate number of result values to find (including this-pointer)
                count = mDescr.ParameterCount;
                // Only instance calls get this far, so the this pointer always adds one slot below
                // the arguments.
                if (!mDescr.IsStatic)
                    count++;
            }
            else if (StoreElementOpCodes.Contains(call.OpCode))
            {
                // Target of storing a value to an array are three elements on the evaluation stack:
                // (1) Array object, (2) array element index and (3) element value
                count = 3;
            }
            else if (call.OpCode == OperationCode.Stfld)
            {
                // Storing to a field takes (1) the object and (2) the value
                count = 2;
            }
            else if (InstructionCache.ConversionOpCodes.Contains(call.OpCode))
            {
                // Conversion does not influence evaluation stack
                count = 0;
            }
            else
                throw new ArgumentException();

            // For a conversion count is 0, so the loop is skipped and the instruction just before
            // it is returned, or Nop when the conversion is the first instruction. Array store
            // example: ldloc.0 (array), ldc.i4.1 (index), ldstr (value), stelem.ref takes count
            // from 3 to 2, 1, 0 and returns ldloc.0.
            int index = start - 1;
            // The break below skips the decrement, so index stays on the found instruction.
            // Running past the start of the method leaves index at -1, which yields Nop.
            for (; count > 0 && index > -1; index--)
            {
                Instruction ins = Instructions[index];
                // Each instruction moves count by its net stack effect, read backwards. A push
                // accounts for one wanted value. A value consumed before the call means one more
                // earlier push belongs to that consumer. For example, add takes two values and
                // pushes one, a net of +1. Opcodes in none of the sets, such as branches or dup,
                // leave count unchanged.
                if (ProducingOpCodes.Contains(ins.OpCode))
                    count--;
                else if (ConsumingOpCodes.Contains(ins.OpCode))
                    count += ins.OpCode == OperationCode.Stfld ? 2 : 1; // stfld takes the object and the value
                else if (InstructionCache.MethodOpCodes.Contains(ins.OpCode) && ins.Operand is MemberDescriptor)
                {
                    // Method call consumes its parameters ...
                    var desc = (MemberDescriptor)ins.Operand;
                    // Net effect of an earlier call: its arguments and this pointer must be
                    // skipped, minus the one value it returns.
                    count += desc.ParameterCount;

                    // ... plus this pointer (if not static) ...
                    if (!desc.IsStatic)
                        count++;

                    // ... but produces one value (if non-void) ...
                    if (desc.ReturningType != null)
                        count--;
                }
                else if (LoadElementOpCodes.Contains(ins.OpCode))
                    count++;
                else if (StoreElementOpCodes.Contains(ins.OpCode))
                    count+=3;

                // Stop searching if track target was found
                if (count == 0)
                    break;
            }

            // If target was found then returns found instruction ...
            if (index > -1)
                return Instructions[index];

            // ... otherwise a no-operation instruction is returned.
            return new Instruction {OpCode = OperationCode.Nop};
        }
    }
}
