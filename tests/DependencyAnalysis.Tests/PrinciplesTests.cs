/*
 * Checks the design-principle analyses over the samples model: acyclic dependencies, stable
 * dependencies and duplicated code. It also checks the suffix trees under the duplicate search,
 * which find repeated runs within one sequence or runs shared by several. The string tests use
 * plain characters, so the expected indices can be counted by hand.
 */
using System.Linq;
using DependencyAnalysis.Algorithms.SubstringDetection;
using Xunit;

namespace DependencyAnalysis.Tests
{
    public class PrinciplesTests
    {
        [Fact]
        public void CycleBetweenTwoNamespacesIsFound()
        {
            var cycles = Principles.AcyclicDependencies(Analysed.Samples.Model);
            // Exactly one cycle exists in the samples, and it contains both Cycle namespaces.
            var cycle = Assert.Single(cycles);
            Assert.Equal(new[] { "Samples.Cycle.Back", "Samples.Cycle.Front" }, cycle.Select(x => x.FullName).OrderBy(x => x));
        }

        [Fact]
        public void DependencyOnLessStableSubmoduleIsReported()
        {
            var reported = Principles.StableDependencies<DataModel.SubmoduleDescriptor>(Analysed.Samples.Model);
            // Each tuple holds the depending submodule, its instability, the submodule it depends
            // on and that submodule's instability.
            var violation = Assert.Single(reported, x => x.Item1.FullName == "Samples.Stable");
            Assert.Equal("Samples.Unstable", violation.Item3.FullName);
            Assert.Equal(0.5, violation.Item2);
            // Stable, at 0.5, depends on Unstable, at 2/3; depending on the less stable of the two
            // is what makes this a violation.
            Assert.Equal(2.0 / 3, violation.Item4, 6);
            Assert.DoesNotContain(reported, x => x.Item1.FullName == "Samples.Unstable" || x.Item1.FullName == "Samples.Logic");
            // The type argument chooses the level of the check, and TypeDescriptor is rejected.
            Assert.Throws<System.ArgumentException>(() => Principles.StableDependencies<DataModel.TypeDescriptor>(Analysed.Samples.Model));
        }

        [Fact]
        public void DuplicatedCodeBetweenAndInsideMethods()
        {
            // 30 is the minimum run length in instructions; the last asserts check that every
            // reported duplicate reaches it.
            var duplicates = Principles.DontRepeatYourself(Analysed.Samples.Model, 30).ToList();
            var between = Assert.Single(duplicates, x => x.Members.Select(m => m.Name).Distinct().Count() == 2);
            Assert.Equal(new[] { "Mix", "Sum" }, between.Members.Select(x => x.Name).OrderBy(x => x));
            // Both copies start at instruction 0 of their method.
            Assert.Equal(new[] { 0, 0 }, between.StartIndices);
            Assert.InRange(between.NumberOfInstructions, 40, 1000);

            // A run repeated inside one method lists that member for each copy, with two start
            // indices.
            var inside = Assert.Single(duplicates, x => x.Members.All(m => m.Name == "Twice"));
            Assert.Equal(2, inside.StartIndices.Length);
            Assert.InRange(inside.NumberOfInstructions, 40, 1000);

            Assert.All(duplicates, x => Assert.InRange(x.NumberOfInstructions, 30, 1000));
            Assert.Empty(Principles.DontRepeatYourself(Analysed.Samples.Model, 200));
        }

        [Fact]
        public void LongestRepetitionInOneText()
        {
            var repetition = new SuffixTree("xabcabcyabcz".ToCharArray()).FindLongestRepeatition();
            Assert.Equal(3, repetition.Length);
            // abc repeats at indices 1, 4 and 8, and no longer run repeats.
            Assert.Equal(new[] { 1, 4, 8 }, repetition.BeginIndices);
            // With no repeated character there is nothing to report, and null is returned.
            Assert.Null(new SuffixTree("abc".ToCharArray()).FindLongestRepeatition());
        }

        [Fact]
        public void MaximalCommonSubstringsOfSeveralTexts()
        {
            var texts = new[] { "qhelloworldq".ToCharArray(), "zzhelloworld".ToCharArray(), "hellz".ToCharArray() };
            var common = new GeneralizedSuffixTree(texts).FindCommonSubstrings(4);
            var found = Assert.Single(common, x => x.Length == 10);
            // helloworld begins at index 1 in the first text and at index 2 in the second.
            Assert.Equal(new[] { 0, 1 }, found.TextIndices);
            Assert.Equal(new[] { 1, 2 }, found.BeginIndices);
            // "hell" is shared by all three; no shorter piece of "helloworld" is reported
            var hell = Assert.Single(common, x => x.Length == 4);
            Assert.Equal(new[] { 0, 1, 2 }, hell.TextIndices);
            Assert.Equal(2, common.Count);
            // The longest shared run has length 10, so a minimum of 11 finds nothing.
            Assert.Empty(new GeneralizedSuffixTree(texts).FindCommonSubstrings(11));
        }
    }
}
