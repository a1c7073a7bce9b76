/*
 * Decodes a method's raw IL byte stream into a list of Instruction records. A static constructor
 * builds two lookup tables from the OpCodes fields: one for single-byte codes, and one indexed by
 * the second byte of codes that start with 0xFE. ReadInstructions captures the method's locals,
 * parameters and generic arguments in instance fields. It then walks the bytes, and ReadOperand
 * consumes and resolves each operand against the method's module. Because this state lives in
 * fields, calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Diagnostics.Contracts;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Internal
{
    public class CilParser
    {
        #region static part: opcode resolving

        /// <summary>
        /// Indexed by the opcode byte itself, covering values 0x00 through 0xE0. Slots for
        /// undefined codes keep the default OpCode.
        /// </summary>
        private static OpCode[] _singleByteOpCode;
        /// <summary>
        /// Indexed by the low byte of a two-byte code; for example ldftn, 0xFE06, sits in slot 6.
        /// </summary>
        private static OpCode[] _doubleByteOpCode;

        static CilParser()
        {
            CreateOpCodes();
        }

        private static void CreateOpCodes()
        {
            _singleByteOpCode = new OpCode[0xe1];
            _doubleByteOpCode = new OpCode[0x1f];
            var opCodeFields = GetOpCodeFields();
            foreach (var opCodeField in opCodeFields)
            {
                var opCode = (OpCode)opCodeField.GetValue(null);
                // Nternal entries are skipped, and the single-byte table only has room for values
                // up to 0xE0.
                if (opCode.OpCodeType == OpCodeType.Nternal)
                    continue;

                if (opCode.Size == 1)
                {
                    _singleByteOpCode[opCode.Value] = opCode;
                }
                else
                {
                    // The Value of a two-byte code is negative as a short, so masking with 0xff
                    // keeps just the second byte.
                    _doubleByteOpCode[opCode.Value & 0xff] = opCode;
                }
            }
        }

        #endregion

        #region non-static part
        //members of this part of the class are part of parsing of cil code

        private byte[] _instructions;
        private IList<LocalVariableInfo> _locals;
        private ParameterInfo[] _parameters;
        private Type[] _typeArgs;
        private Type[] _methodArgs;
        private MethodBase _currentMethod;
        private List<Instruction> _ilInstructions;

        public int CurrentVariableCount { get; private set; }
        public ParameterInfo[] Parameters { get { return _parameters; } }


        /// <summary>
        /// When set, nop instructions are left out of the result. Each kept instruction still
        /// carries its real byte position in Offset, so branch targets stay valid.
        /// </summary>
        public bool IgnoreNop { get; set; }

        /// <summary>
        /// Reads one opcode and its operand per step until the IL body ends. Methods without a
        /// body, such as abstract or extern ones, yield an empty list. A NotSupportedException from
        /// ReadOperand aborts the whole read.
        /// </summary>
        public List<Instruction> ReadInstructions(MethodBase method)
        {
            _currentMethod = method;
            var methodBody = _currentMethod.GetMethodBody();

            if (methodBody == null)
            {
                _ilInstructions = new List<Instruction>();
                return _ilInstructions;
            }

            _locals = methodBody.LocalVariables;
            CurrentVariableCount = _locals.Count;
            _instructions = methodBody.GetILAsByteArray();
            _ilInstructions = new List<Instruction>(_instructions.Length / 2);
            _parameters = method.GetParameters();

            try
            {
                // Generic arguments give ResolveMember the context it needs for tokens that refer
                // to generic parameters. A NotSupportedException here is treated as non-generic.
                if (method.GetType() != typeof(ConstructorInfo) && method.IsGenericMethod)
                {
                    _methodArgs = method.GetGenericArguments();
                }
            }
            catch (NotSupportedException)
            {
                //not generic
            }

            try
            {
                if (method.DeclaringType != null && method.DeclaringType.IsGenericType)
                {
                    _typeArgs = method.DeclaringType.GetGenericArguments();
                }
            }
            catch (NotSupportedException)
            {
                //not generic
            }

            using (var mrdr = new MemoryStream(_instructions))
            {
                using (var rdr = new BinaryReader(mrdr, Encoding.UTF8))
                {
                    while (mrdr.Position < mrdr.Length)
                    {
                        var instruction = new Instruction() { Offset = mrdr.Position };

                        var @byte = rdr.ReadByte();
                        // The byte 0xFE introduces a two-byte opcode, and its second byte indexes
                        // the second table. A first byte of 0xE1 or more falls outside the first
                        // table and throws.
                        var code = @byte != 0xfe ? _singleByteOpCode[@byte] : _doubleByteOpCode[rdr.ReadByte()];

                        // The opcode bytes are already consumed, so ReadOperand starts exactly at
                        // the operand and leaves the stream at the next instruction.
                        instruction.OperandNonSerialized = ReadOperand(code, method.Module, rdr);
                        // Resolved members and variables stay only in the non-serialized slot,
                        // while plain values are also copied to Operand.
                        if (!ComplexOperands.Contains(code.OperandType))
                        {
                            instruction.Operand = instruction.OperandNonSerialized;
                        }

                        if (code.Size == 1)
                        {
                            instruction.OpCode = (OperationCode)code.Value;
                        }
                        else
                        {
                            // Value is a negative short; adding 0x10000 gives the unsigned two-byte
                            // code in OperationCode. For example, ceq (0xFE01) becomes 0xFE01.
                            instruction.OpCode = (OperationCode)(0x10000 + code.Value);
                        }

                        if (!IgnoreNop || instruction.OpCode != OperationCode.Nop)
                        {
                            _ilInstructions.Add(instruction);
                        }

                    }
                }
            }

            return _ilInstructions;
        }

        /// <summary>
        /// Operand kinds whose values are reflection objects (members, types, tokens, locals and
        /// parameters). Their results are kept out of the serialized Operand.
        /// </summary>
        private static readonly HashSet<OperandType> ComplexOperands = new HashSet<OperandType>()
                                                {   
                                                    OperandType.InlineTok,
                                                    OperandType.InlineType,
                                                    OperandType.InlineMethod,
                                                    OperandType.InlineField,
                                                    OperandType.ShortInlineVar,
                                                    OperandType.InlineVar,
                                                };

        /// <summary>
        /// Reads one opcode's operand and returns it, or returns null for opcodes without an
        /// operand. Every handled case jumps to InlineNone to return, and any other operand type
        /// throws NotSupportedException.
        /// </summary>
        private object ReadOperand(OpCode code, Module module, BinaryReader reader)
        {
            var stream = reader.BaseStream;

            object operand = null;
            switch (code.OperandType)
            {
                // Targets are relative to the end of the whole switch instruction, which is the
                // stream position after all offsets are read. For example, a switch at offset 0
                // with two cases ends at 1 + 4 + 8 = 13, so a relative offset of 3 gives target
                // 16.
                case OperandType.InlineSwitch:
                    {
                        int count = reader.ReadInt32();
                        var casesPositions = new int[count];
                        var casesRelativePositions = new int[count];
                        for (var i = 0; i < count; i++)
                        {
                            casesRelativePositions[i] = reader.ReadInt32();
                        }
                        for (var j = 0; j < count; j++)
                        {
                            casesPositions[j] = (int)stream.Position + casesRelativePositions[j];
                        }
                        operand = casesPositions;
                        goto case OperandType.InlineNone;
                    }
                case OperandType.ShortInlineBrTarget:
                    {
                        // ReadSByte runs before Position is read, so the base is the end of the
                        // instruction. A br.s at offset 10 with operand 5 ends at 12 and targets
                        // 17, boxed as a long.
                        operand = reader.ReadSByte() + stream.Position;
                        goto case OperandType.InlineNone;
                    }
                case OperandType.InlineBrTarget:
                    {
                        // Same as the short form, but with a four-byte relative offset; the result
                        // is also boxed as a long.
                        operand = reader.ReadInt32() + stream.Position;
                        goto case OperandType.InlineNone;
                    }
                case OperandType.ShortInlineI:
                    {
                        // Only ldc.i4.s takes a signed byte; other opcodes with this operand kind
                        // get the raw byte.
                        if (code == OpCodes.Ldc_I4_S)
                        {
                            operand = (sbyte)reader.ReadByte();
                        }
                        else
                        {
                            operand = reader.ReadByte();
                        }
                        goto case OperandType.InlineNone;
                    }
                case OperandType.InlineI:
                    {
                        operand = reader.ReadInt32();
                        goto case OperandType.InlineNone;
                    }
                case OperandType.ShortInlineR:
                    {
                        operand = reader.ReadSingle();
                        goto case OperandType.InlineNone;
                    }
                case OperandType.InlineR:
                    {
                        operand = reader.ReadDouble();
                        goto case OperandType.InlineNone;
                    }
                case OperandType.InlineI8:
                    {
                        operand = reader.ReadInt64();
                        goto case OperandType.InlineNone;
                    }
                case OperandType.InlineSig:
                    {
                        operand = module.ResolveSignature(reader.ReadInt32());
                        goto case OperandType.InlineNone;
                    }
                case OperandType.InlineString:
                    {
                        operand = module.ResolveString(reader.ReadInt32());
                        goto case OperandType.InlineNone;
                    }
                case OperandType.InlineField:
                case OperandType.InlineMethod:
                case OperandType.InlineTok:
                case OperandType.InlineType:
                    {
                        // Field, method, type and token operands all resolve through one call,
                        // using the captured generic arguments.
                        operand = module.ResolveMember(reader.ReadInt32(), _typeArgs, _methodArgs);
                        goto case OperandType.InlineNone;
                    }

                case OperandType.ShortInlineVar:
                case OperandType.InlineVar:
                    {
                        if (code.OperandType == OperandType.ShortInlineVar)
                        {
                            operand = GetVariable(code, reader.ReadByte());
                        }
                        else
                        {
                            operand = GetVariable(code, reader.ReadUInt16());
                        }
                        goto case OperandType.InlineNone;
                    }

                case OperandType.InlineNone:
                    {
                        return operand;
                    }
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Maps a variable index to a LocalVariableInfo or a ParameterInfo. Opcodes whose name
        /// contains "loc" (such as ldloc.s, stloc or ldloca.s) index locals, and all others index
        /// arguments.
        /// </summary>
        private object GetVariable(OpCode code, int index)
        {
            if (code.Name.Contains("loc"))
            {
                return _locals[index];
            }

            // In instance methods argument 0 is the implicit this, which GetParameters omits, so
            // ldarg.s 2 maps to _parameters[1].
            if (!_currentMethod.IsStatic)
            {
                index--;
            }

            return _parameters[index];
        }

        #endregion

        #region external accessor

        private static IEnumerable<FieldInfo> GetOpCodeFields()
        {
            return typeof(OpCodes).GetFields(BindingFlags.Static | BindingFlags.Public);
        }

        #endregion

    }
}
