using System.Linq;
using DependencyAnalysis.DataModel;
using DependencyAnalysis.Internal;
using Samples.Demeter;
using Samples.Liskov;
using Samples.Purity;
using Xunit;

namespace DependencyAnalysis.Tests
{
    public class ChecksTests
    {
        [Fact]
        public void ChainThroughNonDataObjectsBreaksLawOfDemeter()
        {
            var model = Analysed.Samples.Model;
            Assert.True(Analysed.Type<Settings>().IsDataObject);
            Assert.False(Analysed.Type<Garage>().IsDataObject);
            var found = LawOfDemeterPrinciple.SearchForConcatenatedCalls(Analysed.Type<Driver>().Members.Cast<IDescriptor>().ToList(), model.InstructionCache);
            var chain = Assert.Single(found);
            Assert.Equal("Drive", chain.Key.Name);
            Assert.Equal(new[] { "Engine", "Car" }, chain.Value.Select(x => x.Name));
        }

        [Fact]
        public void OverridesThatBreakTheirBaseAreReported()
        {
            var members = new[] { typeof(Forgetful), typeof(Thrower), typeof(Polite) }
                .SelectMany(type => Analysed.Samples.Model.DependenciesPerType.Keys.Cast<TypeDescriptor>().Single(x => x.FullName == type.FullName).Members);
            var violating = new LiskovSubstitutionPrinciple(Analysed.Samples.Model).SelectViolatingMembers(members).ToList();
            Assert.Equal(new[] { "Samples.Liskov.Forgetful", "Samples.Liskov.Thrower" }, violating.Select(x => x.ImplementingType.FullName).OrderBy(x => x));
            // a type whose base lies outside the model has nothing to violate
            Assert.Empty(new LiskovSubstitutionPrinciple(Analysed.Samples.Model).SelectViolatingMembers(Analysed.Type<Samples.Logic.Calculator>().Members));
        }

        [Fact]
        public void PurityFlagsOfMethodsAndTheirCallers()
        {
            new Methodenreinheit(Analysed.Samples.Model).Evaluate();
            Assert.Equal(Purity.Pure, Analysed.Member<Counter>("Add").Purity);
            Assert.Equal(Purity.ModifySelf, Analysed.Member<Counter>("Increment").Purity);
            Assert.Equal(Purity.ModifyCommon, Analysed.Member<Counter>("Publish").Purity);
            Assert.Equal(Purity.ModifyParameter, Analysed.Member<Counter>("Fill").Purity & Purity.ModifyParameter);
            Assert.Equal(Purity.CallModifySelf, Analysed.Member<Counter>("Twice").Purity & Purity.CallModifySelf);
            Assert.Equal(Purity.CallModifyCommon, Analysed.Member<Counter>("Announce").Purity & Purity.CallModifyCommon);
        }
    }
}
