using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DependencyAnalysis.DataModel;
using DependencyAnalysis.Internal;
using Samples.Edges;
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
            // Shape, IShape, Circle and Square.
            Assert.Equal(4, Analysed.Submodule("Samples.Shapes").Types.Count);

            var logicTargets = model.DependenciesPerSubmoduleOut[Analysed.Submodule("Samples.Logic")]
                .Select(x => x.Target.ImplementingType.Submodule.FullName);
            Assert.Contains("Samples.Shapes", logicTargets);

            var make = Analysed.Member<Calculator>("Make");
            Assert.Equal(MemberType.Method, make.MemberType);
            Assert.Equal("Samples.Shapes.Circle Make(Double)", make.Signature);
            Assert.Equal("Circle", make.ReturningType.Name);
            Assert.Same(Analysed.Type<Calculator>(), make.Parent);
            // Member, type, submodule, module: the module is three parents up and has no parent of
            // its own.
            Assert.Same(module, make.Parent.Parent.Parent);
            Assert.Null(module.Parent);
            Assert.Contains(model.InstructionCache.GetInstructions(make), x => x.OpCode == OperationCode.Newobj);
            Assert.Contains(model.DependenciesPerMemberOut[make], x => x.ReferenceType == ReferenceType.Return && x.Target.ImplementingType.Name == "Circle");
            // try/finally has no catch type under Mono; the method is analysed all the same
            Assert.NotEmpty(model.InstructionCache.GetInstructions(Analysed.Member<Calculator>("Guarded")));
        }

        [Fact]
        public void InstructionsCachedFromParallelTypesAreAllKept()
        {
            // the analyser caches each method's instructions from its parallel type analysis
            var cache = new InstructionCache();
            // Many methods, so concurrent inserts contend; a lost write shows up as a method
            // without exactly one instruction.
            var methods = Enumerable.Range(0, 200000).Select(i => new MemberDescriptor { Identifier = "m" + i, MemberType = MemberType.Method }).ToList();
            Parallel.ForEach(methods, method => cache.SetInstructions(method, new[] { new Instruction() }));
            Assert.All(methods, method => Assert.Single(cache.GetInstructions(method)));
        }

        [Fact]
        public void FlushingTheCacheWhileDependenciesAreBuilt()
        {
            // a new analysis flushes the builder's cache while another may still build
            var source = new MemberDescriptor { Identifier = "source" };
            // Every hundredth iteration flushes and the rest build, so flushes interleave with
            // builds on other threads; the test passes if nothing throws.
            Parallel.For(0, 400000, i =>
            {
                if (i % 100 == 0)
                    DescriptorBuilder.FlushCache();
                else
                    DescriptorBuilder.BuildDependencyDescriptor(source, new MemberDescriptor { Identifier = "t" + i }, ReferenceType.AccessMember);
            });
        }

        [Fact]
        public void CallsAndConstructionsOfSameSignatureOnOtherTypesAreKeptApart()
        {
            // Only one type refers to B; a call of the same signature on another type must not
            // count as a second.
            Assert.Equal(1, Analysed.Samples.Metrics.AfferentCoupling(Analysed.Type<B>()));
            var both = Analysed.Samples.Model.DependenciesPerMemberOut[Analysed.Member<Maker>("Both")].Select(x => x.Target.FullName);
            Assert.Contains("Samples.Edges.I.Int32 F()", both);
            Assert.Contains("Samples.Edges.K.Int32 F()", both);
            Assert.True(Analysed.Samples.Verifier.RefersTo(typeof(Maker), typeof(B)));
        }

        [Fact]
        public void MembersWithoutDependenciesAreInTheModel()
        {
            var orphan = Analysed.Member<Maker>("Orphan");
            // The member is a key with an empty list, not left out of the map.
            Assert.Empty(Analysed.Samples.Model.DependenciesPerMember[orphan]);
            // Orphan is never used, so the check throws and names it in the message.
            var exception = Assert.Throws<DependencyException>(() => Analysed.Samples.Verifier.VerifyMembersAreUsed(Analysed.Type<Maker>(), NodeVisibility.Public));
            Assert.Contains("Orphan", exception.Message);
        }

        [Fact]
        public void GenericParametersKeepTheBodyAndTheField()
        {
            var bag = Analysed.Samples.Model.DependenciesPerType.Keys.Cast<TypeDescriptor>().Single(x => x.FullName == "Samples.Edges.Bag");
            // A method with a generic parameter still has its whole body read; zero here would
            // mean the body was dropped.
            Assert.Equal(5, Analysed.Samples.Model.InstructionCache.GetInstructions(bag.Members.Single(x => x.Name == "Put")).Count);
            Assert.Equal(1, Analysed.Samples.Metrics.NumberOfFields(bag));
        }

        [Fact]
        public void TwoByteOpcodesAreTheirUnsignedValue()
        {
            var parser = new CilParser();
            var instructions = parser.ReadInstructions(typeof(Calculator).GetMethod("Classify"));
            // Two-byte opcodes carry the 0xFE prefix; read as a signed short, Cgt would be -510
            // and match no enum member.
            Assert.Equal(0xFE02, (int)OperationCode.Cgt);
            Assert.Contains(instructions, x => x.OpCode == OperationCode.Cgt);
            // Every opcode read must be a defined enum value, so no decoded byte falls outside the
            // enum.
            Assert.All(instructions, x => Assert.True(System.Enum.IsDefined(typeof(OperationCode), x.OpCode)));
        }

        [Fact]
        public void VisibilityFollowsTheAccessModifier()
        {
            Assert.Equal(NodeVisibility.Protected, Analysed.Member<Shape>("Id").Visibility);
            Assert.Equal(NodeVisibility.Internal, Analysed.Member<Shape>("Tag").Visibility);
            Assert.Equal(NodeVisibility.Private, Analysed.Member<Circle>("_radius").Visibility);
            Assert.Equal(NodeVisibility.Public, Analysed.Member<Square>("Side").Visibility);
            Assert.Equal(NodeVisibility.Protected, Analysed.Member<A>("Guard").Visibility);
            Assert.Equal(NodeVisibility.Internal, Analysed.Member<A>("Share").Visibility);
        }

        [Fact]
        public void InheritanceLinksProjectTypes()
        {
            var shape = Analysed.Type<Shape>();
            // Sorted so the assertion does not depend on the order the model keeps.
            Assert.Equal(new[] { "Circle", "Square" }, shape.ImplementingTypes.Select(x => x.Name).OrderBy(x => x));
            Assert.Contains(Analysed.Type<IShape>(), shape.InheritedTypes);
            Assert.Contains(shape, Analysed.Type<Circle>().InheritedTypes);
            Assert.Equal(AbstractionType.Interface, Analysed.Type<IShape>().AbstractionType);
        }
    }
}
