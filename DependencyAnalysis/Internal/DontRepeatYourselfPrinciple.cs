/*
 * Finds repeated runs of IL opcodes, both inside one method and across methods.
 * SelectRelevantMembers turns each qualifying method into a char array of its opcodes and returns
 * the arrays in an InstructionsByMembers whose two lists run in parallel. Both Find methods take
 * that object and rely on that pairing. FindDuplicatesInsideMembers builds one suffix tree per
 * sequence, while FindDuplicatesBetweenMembers builds one generalized suffix tree over all of
 * them. Each turns the repeats it finds into CodeDuplicate records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DependencyAnalysis.Algorithms.SubstringDetection;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Internal
{
    public static class DontRepeatYourselfPrinciple
    {
        /// <summary>
        /// Members[i] owns InstructionSequences[i]. Both lists must keep the same length and order,
        /// because duplicates are mapped back to members by position.
        /// </summary>
        public class InstructionsByMembers
        {
            public IList<MemberDescriptor> Members;
            public IList<char[]> InstructionSequences;
        }

        public static IEnumerable<CodeDuplicate> FindDuplicatesInsideMembers(int minimalLength,
            InstructionsByMembers memberInstructions)
        {
            var duplicates = new List<CodeDuplicate>();
            for (int i = 0; i < memberInstructions.Members.Count; i++)
            {
                var member = memberInstructions.Members[i];
                char[] instructions = memberInstructions.InstructionSequences[i];
                // A repetition needs two occurrences of minimalLength opcodes. With minimalLength
                // 5, a method of 9 instructions is skipped before any tree is built.
                if (instructions.Length < 2*minimalLength)
                {
                    continue;
                }
                var suffixTree = new SuffixTree(memberInstructions.InstructionSequences[i]);
                // Only the longest repetition is taken, so each member yields at most one
                // CodeDuplicate here.
                var commonSubstring = suffixTree.FindLongestRepeatition();
                if (commonSubstring == null || commonSubstring.Length < minimalLength)
                {
                    continue;
                }
                // Every occurrence lies in the same member, so the member is repeated once per
                // begin index. This keeps Members and StartIndices the same length.
                var memberDescriptors = new MemberDescriptor[commonSubstring.BeginIndices.Length];
                var startIndices = new List<int>();
                for (int k = 0; k < commonSubstring.BeginIndices.Length; k++)
                {
                    memberDescriptors[k] = member;
                    startIndices.Add(commonSubstring.BeginIndices[k]);
                }
                var codeDuplicate = new CodeDuplicate
                    {
                        NumberOfInstructions = commonSubstring.Length,
                        Members = memberDescriptors,
                        StartIndices = startIndices.ToArray()
                    };
                duplicates.Add(codeDuplicate);
            }

            return duplicates;
        }

        public static List<CodeDuplicate> FindDuplicatesBetweenMembers(int minimalLength,
            InstructionsByMembers memberInstructions)
        {
            var duplicates = new List<CodeDuplicate>();
            // Each sequence becomes one text of the tree in list order, so a text index equals an
            // index into Members.
            var generalizedTree = new GeneralizedSuffixTree(memberInstructions.InstructionSequences.ToArray());
            IList<CommonSubstring> commonSubstrings = generalizedTree.FindCommonSubstrings(minimalLength);
            foreach (CommonSubstring substring in commonSubstrings)
            {
                var memberDescriptors = new List<MemberDescriptor>();
                var startIndices = new List<int>();
                for (int i = 0; i < substring.TextIndices.Length; i++)
                {
                    // TextIndices[i] and BeginIndices[i] describe the same occurrence: which
                    // sequence it is in, and where it starts in that sequence.
                    memberDescriptors.Add(memberInstructions.Members[substring.TextIndices[i]]);
                    startIndices.Add(substring.BeginIndices[i]);
                }
                var codeDuplicate = new CodeDuplicate
                    {
                        NumberOfInstructions = substring.Length,
                        Members = memberDescriptors.ToArray(),
                        StartIndices = startIndices.ToArray()
                    };
                duplicates.Add(codeDuplicate);
            }

            return duplicates;
        }

        public static InstructionsByMembers SelectRelevantMembers(int minimalLength,
                                                                  IEnumerable<MemberDescriptor> memberHash,
                                                                  InstructionCache cache)
        {
            var instructionSequences = new List<char[]>();
            var members = new List<MemberDescriptor>();
            foreach (MemberDescriptor member in memberHash)
            {
                // Compiler-generated members, non-methods and static constructors are left out of
                // the analysis.
                if (member.IsGenerated || member.MemberType != MemberType.Method || member.Name == ".cctor")
                {
                    continue;
                }
                IList<Instruction> instructions = cache.GetInstructions(member);
                // A method shorter than minimalLength cannot hold a duplicate of that length, so
                // it never reaches a suffix tree.
                if (instructions.Count < minimalLength)
                {
                    continue;
                }
                // The member and its sequence are added in the same pass, which keeps both lists
                // aligned.
                members.Add(member);
                var instructionSequence = new char[instructions.Count];
                for (int i = 0; i < instructions.Count; i++)
                {
                    Instruction instruction = instructions[i];
                    // Only the opcode is kept, cast to a char. Two runs therefore match when their
                    // opcodes match, even if their operands differ.
                    instructionSequence[i] = (char) instruction.OpCode;
                }
                instructionSequences.Add(instructionSequence);
            }

            return new InstructionsByMembers {Members = members, InstructionSequences = instructionSequences};
        }
    }
}
