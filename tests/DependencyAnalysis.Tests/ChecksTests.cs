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
            var setup = Analysed.Fresh();
            Assert.True(Analysed.Type<Settings>(setup).IsDataObject);
            Assert.False(Analysed.Type<Garage>(setup).IsDataObject);
            var found = LawOfDemeterPrinciple.SearchForConcatenatedCalls(Analysed.Type<Driver>(setup).Members.Cast<IDescriptor>().ToList(), setup.Model.InstructionCache);
            Assert.Equal(new[] { "Chain", "Drive", "Later", "Own" }, found.Keys.Select(x => x.Name).OrderBy(x => x));
            Assert.Equal(new[] { "Engine", "Car" }, found.Single(x => x.Key.Name == "Drive").Value.Select(x => x.Name));
            // a chain of calls from a parameter and from an own field
            Assert.Equal(new[] { "GetEngine", "GetCar" }, found.Single(x => x.Key.Name == "Chain").Value.Select(x => x.Name));
            Assert.Equal(new[] { "GetEngine", "GetCar" }, found.Single(x => x.Key.Name == "Own").Value.Select(x => x.Name));
            // after a statement that loaded and stored other values
            Assert.Equal(new[] { "GetEngine", "GetCar" }, found.Single(x => x.Key.Name == "Later").Value.Select(x => x.Name));
        }

        [Fact]
        public void OverridesThatBreakTheirBaseAreReported()
        {
            var members = new[] { typeof(Forgetful), typeof(Thrower), typeof(Polite), typeof(CleanAct), typeof(Plot), typeof(Ignoring) }
                .SelectMany(type => Analysed.Samples.Model.DependenciesPerType.Keys.Cast<TypeDescriptor>().Single(x => x.FullName == type.FullName).Members);
            var violating = new LiskovSubstitutionPrinciple(Analysed.Samples.Model).SelectViolatingMembers(members).ToList();
            // Reset has no dependency at all; CleanAct only calls its base, which writes a field of
            // Base; Plot's virtual Area implements an interface member; Ignoring drops the base's
            // result and returns a field
            Assert.Equal(new[] { "Forgetful.Reset", "Forgetful.Value", "Ignoring.Value", "Thrower.Act" }, violating.Select(x => x.ImplementingType.Name + "." + x.Name).OrderBy(x => x));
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
            // a stored value that is not a single load
            Assert.Equal(Purity.ModifySelf, Analysed.Member<Counter>("Reset").Purity);
            Assert.Equal(Purity.ModifySelf, Analysed.Member<Counter>("Sum").Purity);
            // a collection changed through a call that takes an argument
            Assert.Equal(Purity.CallModifySelf, Analysed.Member<Counter>("Push").Purity & Purity.CallModifySelf);
            Assert.Equal(Purity.CallModifySelf, Analysed.Member<Counter>("Drop").Purity & Purity.CallModifySelf);
            Assert.Equal(Purity.CallModifySelf, Analysed.Member<Counter>("Prune").Purity & Purity.CallModifySelf);
            Assert.Equal(Purity.CallModifyCommon, Analysed.Member<Counter>("Log").Purity & Purity.CallModifyCommon);
            // a static method changes its parameter
            Assert.Equal(Purity.ModifyParameter, Analysed.Member<Acc>("Rename").Purity & Purity.ModifyParameter);
            // an instance method changes itself, then its parameter
            Assert.Equal(Purity.ModifyParameter, Analysed.Member<Acc>("Both").Purity & Purity.ModifyParameter);
        }
    }
}
