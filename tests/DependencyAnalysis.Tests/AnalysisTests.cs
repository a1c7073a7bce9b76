using System.Linq;
using System.Reflection;
using DependencyAnalysis.DataModel;
using DependencyAnalysis.Internal;
using Samples.Logic;
using Samples.Shapes;
using Xunit;

namespace DependencyAnalysis.Tests
{
    public class AnalysisTests
    {
        [Fact]
        public void AnalysingAssemblyFillsModulesSubmodulesTypesMembersAndDependencies()
        {
            var model = Analysed.Samples.Model;
            var module = model.DependenciesPerModule.Keys.Cast<ModuleDescriptor>().Single(x => x.IsPartOfProject);
            Assert.Equal("Samples", module.Name);
            Assert.Contains("Samples.Logic", module.Submodules.Select(x => x.Name));
            Assert.Contains("Samples.Shapes", module.Submodules.Select(x => x.Name));
            Assert.Equal(4, Analysed.Submodule("Samples.Shapes").Types.Count);

            var logicTargets = model.DependenciesPerSubmoduleOut[Analysed.Submodule("Samples.Logic")]
                .Select(x => x.Target.ImplementingType.Submodule.FullName);
            Assert.Contains("Samples.Shapes", logicTargets);

            var make = Analysed.Member<Calculator>("Make");
            Assert.Equal(MemberType.Method, make.MemberType);
            Assert.Equal("Samples.Shapes.Circle Make(Double)", make.Signature);
            Assert.Equal("Circle", make.ReturningType.Name);
            Assert.Same(Analysed.Type<Calculator>(), make.Parent);
            Assert.Same(module, make.Parent.Parent.Parent);
            Assert.Null(module.Parent);
            Assert.Contains(model.InstructionCache.GetInstructions(make), x => x.OpCode == OperationCode.Newobj);
            // try/finally has no catch type under Mono; the method is analysed all the same
            Assert.NotEmpty(model.InstructionCache.GetInstructions(Analysed.Member<Calculator>("Guarded")));
        }

        [Fact]
        public void TwoByteOpcodesAreTheirUnsignedValue()
        {
            var parser = new CilParser();
            var instructions = parser.ReadInstructions(typeof(Calculator).GetMethod("Classify"));
            Assert.Equal(0xFE02, (int)OperationCode.Cgt);
            Assert.Contains(instructions, x => x.OpCode == OperationCode.Cgt);
            Assert.All(instructions, x => Assert.True(System.Enum.IsDefined(typeof(OperationCode), x.OpCode)));
        }

        [Fact]
        public void VisibilityFollowsTheAccessModifier()
        {
            Assert.Equal(NodeVisibility.Protected, Analysed.Member<Shape>("Id").Visibility);
            Assert.Equal(NodeVisibility.Internal, Analysed.Member<Shape>("Tag").Visibility);
            Assert.Equal(NodeVisibility.Private, Analysed.Member<Circle>("_radius").Visibility);
            Assert.Equal(NodeVisibility.Public, Analysed.Member<Square>("Side").Visibility);
        }

        [Fact]
        public void InheritanceLinksProjectTypes()
        {
            var shape = Analysed.Type<Shape>();
            Assert.Equal(new[] { "Circle", "Square" }, shape.ImplementingTypes.Select(x => x.Name).OrderBy(x => x));
            Assert.Contains(Analysed.Type<IShape>(), shape.InheritedTypes);
            Assert.Contains(shape, Analysed.Type<Circle>().InheritedTypes);
            Assert.Equal(AbstractionType.Interface, Analysed.Type<IShape>().AbstractionType);
        }
    }
}
