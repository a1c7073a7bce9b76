/*
 * Defines the serializable record for one decoded IL instruction, a per-member store of such
 * records, and static opcode sets used to classify instructions. Instruction keeps an offset, an
 * opcode and two operand slots, and only one of those slots, Operand, takes part in serialization.
 * InstructionCache maps member descriptors to instruction lists. Writes to the cache are locked,
 * and lookups return an empty list for non-methods and unknown members. The dictionary itself is
 * not serialized. Callers must call Serialize before the cache is written out and Deserialize
 * after it is read back, which moves the entries through an array of key-value pairs.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using DependencyAnalysis.Internal;
using System.Linq;
using System.Runtime.Serialization;

namespace DependencyAnalysis.DataModel
{
    /// <summary>
    /// One decoded IL instruction. The KnownType list lets Operand, which is declared as object,
    /// carry descriptor types and int arrays (the absolute targets of a switch) through
    /// DataContract serialization. The Order values fix the element order in the serialized form.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(MemberDescriptor))]
    [KnownType(typeof(TypeDescriptor))]
    [KnownType(typeof(ModuleDescriptor))]
    [KnownType(typeof(int[]))]
    public class Instruction
    {
        /// <summary>
        /// Byte position of the instruction's first opcode byte within the method's IL body,
        /// counted from zero. Branch operands hold absolute positions on the same scale, so a
        /// branch target can be matched against another instruction's Offset.
        /// </summary>
        [DataMember(Order = 1)]
        public long Offset { get; set; }
        /// <summary>
        /// Marked NonSerialized and given no DataMember attribute, so both binary and DataContract
        /// serialization drop it. That attribute can only go on a field, which is why the property
        /// below wraps an explicit backing field.
        /// </summary>
        [NonSerialized]
        private object _operandNonSerialized;
        /// <summary>
        /// Holds the operand as read from the IL, including the resolved reflection objects
        /// (MemberInfo, LocalVariableInfo, ParameterInfo) that CilParser keeps out of Operand.
        /// After a serialization round trip it is null.
        /// </summary>
        public object OperandNonSerialized
        {
            get { return _operandNonSerialized; }
            set { _operandNonSerialized = value; }
        }
        /// <summary>
        /// Serialized operand. CilParser fills it only for operand kinds outside its
        /// ComplexOperands set, such as numbers, strings, signatures and branch targets. For
        /// member, type, token and variable operands it stays null.
        /// </summary>
        [DataMember(Order = 2)]
        public object Operand { get; set; }
        /// <summary>
        /// Single-byte codes are stored as their own value, while CilParser adds 0x10000 to
        /// two-byte codes, so the two ranges cannot collide.
        /// </summary>
        [DataMember(Order = 3)]
        public OperationCode OpCode { get; set; }
    }

    /// <summary>
    /// Per-member store of decoded instructions plus static opcode sets for classifying them. The
    /// sets are not disjoint: Ldtoken is listed as both a type opcode and a field opcode, every
    /// member of NestingInstructions is also in CyclomaticInstructions, and And and Or sit in both
    /// ArithmethicInstructions and CyclomaticInstructions. A caller that tests several sets can
    /// therefore match one instruction more than once.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(TypeDescriptor))]
    [KnownType(typeof(Instruction))]
    [KnownType(typeof(MemberDescriptor))]
    [KnownType(typeof(ModuleDescriptor))]
    public class InstructionCache
    {
        #region well known opcodes
        /// <summary>
        /// Dealing with TypeDescriptors/TypeReferences
        /// </summary>
        public static readonly ICollection<OperationCode> TypeOpCodes = new HashSet<OperationCode>()
                                                     {
                                                         OperationCode.Castclass, 
                                                         OperationCode._Catch, 
                                                         OperationCode.Newarr, 
                                                         OperationCode.Box, 
                                                         OperationCode.Unbox, 
                                                         OperationCode.Unbox_Any, 
                                                         OperationCode.Isinst, 
                                                         OperationCode.Initobj, 
                                                         OperationCode.Ldtoken
                                                     };

        /// <summary>
        /// Dealing with MethodDescriptors/MethodReferences
        /// </summary>
        public static readonly ICollection<OperationCode> MethodOpCodes = new HashSet<OperationCode>()
                                                       {   
                                                           OperationCode.Call, 
                                                           OperationCode.Callvirt, 
                                                           OperationCode.Calli, 
                                                           OperationCode.Newobj, 
                                                           OperationCode.Ldvirtftn, 
                                                           OperationCode.Ldftn,
                                                           OperationCode.Tail_
                                                       };

        /// <summary>
        /// Dealing with casting operations CSharp primitives 
        /// </summary>
        public static readonly ICollection<OperationCode> ConversionOpCodes = new HashSet<OperationCode>()
                                                                  {
                                                                      OperationCode.Conv_I, 
                                                                      OperationCode.Conv_I1, 
                                                                      OperationCode.Conv_I2, 
                                                                      OperationCode.Conv_I4, 
                                                                      OperationCode.Conv_I8, 
                                                                      OperationCode.Conv_Ovf_I, 
                                                                      OperationCode.Conv_Ovf_I1, 
                                                                      OperationCode.Conv_Ovf_I1_Un, 
                                                                      OperationCode.Conv_Ovf_I2, 
                                                                      OperationCode.Conv_Ovf_I2_Un, 
                                                                      OperationCode.Conv_Ovf_I4, 
                                                                      OperationCode.Conv_Ovf_I4_Un, 
                                                                      OperationCode.Conv_Ovf_I8, 
                                                                      OperationCode.Conv_Ovf_I8_Un, 
                                                                      OperationCode.Conv_Ovf_I_Un, 
                                                                      OperationCode.Conv_Ovf_U, 
                                                                      OperationCode.Conv_Ovf_U1, 
                                                                      OperationCode.Conv_Ovf_U1_Un, 
                                                                      OperationCode.Conv_Ovf_U2, 
                                                                      OperationCode.Conv_Ovf_U2_Un, 
                                                                      OperationCode.Conv_Ovf_U4, 
                                                                      OperationCode.Conv_Ovf_U4_Un, 
                                                                      OperationCode.Conv_Ovf_U8, 
                                                                      OperationCode.Conv_Ovf_U8_Un, 
                                                                      OperationCode.Conv_Ovf_U_Un, 
                                                                      OperationCode.Conv_R4, 
                                                                      OperationCode.Conv_R8, 
                                                                      OperationCode.Conv_R_Un, 
                                                                      OperationCode.Conv_U, 
                                                                      OperationCode.Conv_U1, 
                                                                      OperationCode.Conv_U2, 
                                                                      OperationCode.Conv_U4, 
                                                                      OperationCode.Conv_U8
                                                                  };

        /// <summary>
        /// Dealing with FieldDescriptors/FieldReferences
        /// </summary>
        public static readonly ICollection<OperationCode> FieldOpCodes = new HashSet<OperationCode>()
                                                     { 
                                                         OperationCode.Ldfld,
                                                         OperationCode.Ldflda,
                                                         OperationCode.Ldsfld, 
                                                         OperationCode.Ldsflda, 
                                                         OperationCode.Stfld, 
                                                         OperationCode.Ldftn, 
                                                         OperationCode.Stsfld,
                                                         OperationCode.Ldtoken
                                                     };

        /// <summary>
        /// Dealing with local variables of a method.
        /// </summary>
        public static readonly ICollection<OperationCode> LocalOpCodes = new HashSet<OperationCode>()
                                                         {
                                                             OperationCode.Ldloc,
                                                             OperationCode.Ldloc_0,
                                                             OperationCode.Ldloc_1,
                                                             OperationCode.Ldloc_2,
                                                             OperationCode.Ldloc_3,
                                                             OperationCode.Ldloc_S,
                                                             OperationCode.Ldloca,
                                                             OperationCode.Ldloca_S,
                                                             OperationCode.Stloc,
                                                             OperationCode.Stloc_0,
                                                             OperationCode.Stloc_1,
                                                             OperationCode.Stloc_2,
                                                             OperationCode.Stloc_3,
                                                             OperationCode.Stloc_S
                                                         };

        /// <summary>
        /// Dealing with arguments/inputs of a method.
        /// </summary>
        public static readonly ICollection<OperationCode> ArgumentOpCodes = new HashSet<OperationCode>()
                                                              {
                                                                  OperationCode.Ldarg,
                                                                  OperationCode.Ldarg_0,
                                                                  OperationCode.Ldarg_1,
                                                                  OperationCode.Ldarg_2,
                                                                  OperationCode.Ldarg_3,
                                                                  OperationCode.Ldarg_S,
                                                                  OperationCode.Ldarga
                                                              };

        /// <summary>
        /// These instructions reflect nesting of information flow.
        /// </summary>
        public static readonly ISet<OperationCode> NestingInstructions = new HashSet<OperationCode>()
                                                         {
                                                             OperationCode.Brfalse_S,
                                                             OperationCode.Br_S,
                                                             OperationCode.Br,
                                                             OperationCode.Brfalse,
                                                             OperationCode.Brtrue,
                                                             OperationCode.Brtrue_S,
                                                             OperationCode.Bne_Un,
                                                             OperationCode.Bne_Un_S
                                                         };

        /// <summary>
        /// These instructions increase <see cref="Metrics.ArithmeticOperationsCount"/>
        /// description in www.aivosto.com/project/help/pm-complexity.html#arithmetic
        /// </summary>
        public static readonly ISet<OperationCode> ArithmethicInstructions = new HashSet<OperationCode>()
                                                        {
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
                                                            OperationCode.Xor
                                                        };

        /// <summary>
        /// These instructions increase <see cref="Metrics.CyclomaticComplexity"/>.
        /// See description in article at www.aivosto.com/project/help/pm-complexity.html#cyclomatic 
        /// </summary>
        public static readonly ISet<OperationCode> CyclomaticInstructions = new HashSet<OperationCode>()
                                                        {
                                                            OperationCode.And,
                                                            OperationCode.Or,
                                                            OperationCode.Br_S, 
                                                            OperationCode.Brfalse_S, 
                                                            OperationCode.Br,
                                                            OperationCode.Brfalse,
                                                            OperationCode.Brtrue,
                                                            OperationCode.Brtrue_S, 
                                                            OperationCode._Catch, 
                                                            OperationCode.Leave,
                                                            OperationCode.Leave_S, 
                                                            OperationCode.Bne_Un,
                                                            OperationCode.Bne_Un_S
                                                        };

        /// <summary>
        /// Store value to specific array element
        /// </summary>
        public static readonly ISet<OperationCode> StoreArrayElementInstructions = new HashSet<OperationCode>()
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
        #endregion

        /// <summary>
        /// Transport form of the dictionary and the only data member of the class. Serialize fills
        /// it with the current pairs, and Deserialize rebuilds the dictionary from it and then sets
        /// it back to null. Outside that window it is null, so writing the cache without calling
        /// Serialize first carries no instructions.
        /// </summary>
        [DataMember(Order = 1)]
        private KeyValuePair<MemberDescriptor, IList<Instruction>>[] _instructionsPerMemberSerialized;

        /// <summary>
        /// Live lookup keyed by member descriptor. Deserialization runs no field initializers or
        /// constructors, so after a cache is read back this field is null until Deserialize
        /// recreates it. Storing anything, or looking up a method, before that point throws.
        /// </summary>
        [NonSerialized]
        private Dictionary<MemberDescriptor, IList<Instruction>> _instructionsPerMember =
            new Dictionary<MemberDescriptor, IList<Instruction>>();

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes the caller makes show up in the
        /// cache. Non-method members always get a fresh empty list, even if SetInstructions stored
        /// something for them. A null target throws when MemberType is read.
        /// </summary>
        public IList<Instruction> GetInstructions(MemberDescriptor target)
        {
            if (target.MemberType != MemberType.Method || !_instructionsPerMember.ContainsKey(target))
            {
                // A new list on every call, so a caller may add to it without affecting the cache
                // or other results.
                return new List<Instruction>();
            }
            return _instructionsPerMember[target];
        }

        /// <summary>
        /// Adds or replaces the entry for the member; a second call with the same descriptor keeps
        /// only the newer list. Each write takes the dictionary's lock, so several threads can call
        /// this concurrently.
        /// </summary>
        public void SetInstructions(MemberDescriptor memberDescriptor, IList<Instruction> instructions)
        {
            // Locks on the dictionary instance itself. Deserialize clears and refills that same
            // instance rather than replacing it, so the lock object stays the same once the
            // dictionary exists.
            lock (_instructionsPerMember)
            {
                _instructionsPerMember[memberDescriptor] = instructions;
            }
        }

        /// <summary>
        /// Must run before the cache is written out, because only the array field is a data member.
        /// It copies the current key-value pairs into the array. The pairs still reference the same
        /// instruction lists, and later changes to the dictionary are not picked up until Serialize
        /// runs again.
        /// </summary>
        public void Serialize()
        {
            _instructionsPerMemberSerialized = _instructionsPerMember.ToArray();
        }

        /// <summary>
        /// Must run after the cache is read back. It returns without change when no array is
        /// pending, so a second call, or a call on a cache that was never serialized, keeps the
        /// current dictionary.
        /// </summary>
        public void Deserialize()
        {
            if (_instructionsPerMemberSerialized == null)
            {
                return;
            }
            // Null at this point after deserialization, because the field initializer did not run.
            if (_instructionsPerMember == null)
            {
                _instructionsPerMember = new Dictionary<MemberDescriptor, IList<Instruction>>();
            }
            // Clearing first makes the result hold exactly the serialized entries, not a merge
            // with anything stored before this call.
            _instructionsPerMember.Clear();
            foreach (var entry in _instructionsPerMemberSerialized)
            {
                // A null key would make the indexer throw ArgumentNullException. Dropping null
                // lists means deserialized entries never yield a null result from GetInstructions.
                if (entry.Key != null && entry.Value != null)
                {
                    // Uses indexer assignment rather than Add, so a repeated key keeps the last
                    // list instead of throwing.
                    _instructionsPerMember[entry.Key] = entry.Value;
                }
            }
            // Clearing the array frees the copy and makes any repeat call return early.
            _instructionsPerMemberSerialized = null;
        }
    }
}
