/*
 * Keeps parsed CIL instruction lists for each member descriptor in one dictionary that all three
 * public methods share. LoadInstructions parses a member and fills the dictionary on a miss.
 * SetInstructions overwrites entries directly. GetInstructions only reads, so it returns an empty
 * list until one of the other two has stored that member.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Internal
{
    public class InstructionCache
    {
        /// <summary>
        /// Reads without parsing. A member that is not tagged as a method, or has no entry yet,
        /// yields a new empty list rather than null.
        /// </summary>
        public IList<Instruction> GetInstructions(MemberDescriptor target)
        {
            if (target.MemberType != MemberType.Method || !_instructionsPerMember.ContainsKey(target))
                return new List<Instruction>();

            return _instructionsPerMember[target];
        }

        public IList<Instruction> LoadInstructions(MemberDescriptor target, MemberInfo memberInfo,
            out int variableCount)
        {
            // variableCount is set only when this call parses the body. On a cache hit it stays 0,
            // so a caller that needs the count must take it from the first load.
            variableCount = 0;
            if (memberInfo as MethodBase == null)
                return new List<Instruction>();

            if (!_instructionsPerMember.ContainsKey(target))
            {
                var cilParser = new CilParser {IgnoreNop = true};
                try
                {
                    var instructions = cilParser.ReadInstructions(memberInfo as MethodBase);
                    _instructionsPerMember[target] = instructions;
                    variableCount = cilParser.CurrentVariableCount;
                }
                catch (Exception)
                {
                    // A parse failure caches nothing, so a later call for the same member tries to
                    // parse again.
                    return new List<Instruction>();
                }
            }
            return _instructionsPerMember[target];
        }

        public void SetInstructions(MemberDescriptor memberDescriptor, IList<Instruction> instructions)
        {
            _instructionsPerMember[memberDescriptor] = instructions;
        }

        private readonly Dictionary<MemberDescriptor, IList<Instruction>> _instructionsPerMember =
            new Dictionary<MemberDescriptor, IList<Instruction>>();
    }
}
