/*
 * Caches parsed CIL instructions per member, so each method body is parsed once with no-op
 * instructions skipped. Later calls return the stored list. Non-method members and parse failures
 * get a fresh empty list that is not cached, so a failing method is parsed again on each request.
 * SetInstructions stores or replaces a list directly, and later reads of a method member return
 * it.
 */
using System;
using System.Reflection;
using DependencyAnalysis.DataModel;
using System.Collections.Generic;

namespace DependencyAnalysis
{
    public class InstructionCache
    {
        readonly Dictionary<MemberDescriptor, IList<Instruction>> _instructionsPerMember = new Dictionary<MemberDescriptor, IList<Instruction>>();

        public IList<Instruction> GetInstructions(MemberDescriptor target)
        {
            int variableCount;
            return GetInstructions(target, out variableCount);
        }

        public IList<Instruction> GetInstructions(MemberDescriptor target, out int variableCount)
        {
            // Starting at zero means non-method members and parse failures report no variables.
            variableCount = 0;
            var method = target.MemberInfo as MethodBase;

            if (method == null)
            {
                return new List<Instruction>();
            }

            if (!_instructionsPerMember.ContainsKey(target))
            {
                var cilParser = new CilParser
                                    {
                                        IgnoreNop = true,
                                    };

                List<Instruction> instructions;
                try
                {
                    instructions = cilParser.ReadInstructions(method);
                    _instructionsPerMember[target] = instructions;
                    variableCount = cilParser.CurrentVariableCount;
                }
                catch (Exception)
                {
                    return new List<Instruction>();
                }
            }
            else
            {
                // A cache hit reads the count from the method body, as the parser does.
                var body = method.GetMethodBody();
                variableCount = body != null ? body.LocalVariables.Count : 0;
            }

            // On a miss, the entry was just stored above, so this lookup always finds a key.
            return _instructionsPerMember[target];
        }

        /// <summary>
        /// Overwrites any cached list for the member, with no check that the member is a method.
        /// </summary>
        public void SetInstructions(MemberDescriptor memberDescriptor, IList<Instruction> instructions)
        {
            _instructionsPerMember[memberDescriptor] = instructions;
        }
    }
}
