/*
 * Runs a full analysis of the samples assembly, writes the resulting model through a
 * DataContractSerializer and reads it back. It then checks that the copy keeps descriptor
 * identity, dependency counts and cached instructions, and that it still works with Metrics, Add
 * and Clear. The instruction cache is serialized before writing and deserialized after reading,
 * and the instruction checks on the copy rely on that pair of calls around the serializer.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AnalysisHost;
using DependencyAnalysis.DataModel;
using Xunit;

namespace DependencyAnalysis.Tests
{
    public class HostTests
    {
        [Fact]
        public void AnalysedModelSurvivesTheHostsSerializer()
        {
            var setup = Setup.BuildStandardSetup();
            setup.StartAnalysis(new[] { typeof(Samples.Shapes.Shape).Assembly });
            setup.Model.InstructionCache.Serialize();
            var stream = new MemoryStream();
            // built as App.SerializeToStream and App.DeserializeFromStream build theirs
            new DataContractSerializer(typeof(AnalysisResult), null, int.MaxValue, true, true, null)
                .WriteObject(stream, new AnalysisResult { DependencyModel = setup.Model });
            stream.Position = 0;
            // The writer passes true for preserveObjectReferences, so a descriptor shared across
            // the graph is written once and then referenced; the Assert.Same checks below expect
            // that sharing after the round trip.
            var model = ((AnalysisResult)new DataContractSerializer(typeof(AnalysisResult)).ReadObject(stream)).DependencyModel;
            model.InstructionCache.Deserialize();

            // The project's own module is the only one marked IsPartOfProject; its submodules,
            // types and members are then found by name.
            var module = model.DependenciesPerModule.Keys.Cast<ModuleDescriptor>().Single(x => x.IsPartOfProject);
            var shapes = module.Submodules.Single(x => x.FullName == "Samples.Shapes");
            var circle = shapes.Types.Single(x => x.Name == "Circle");
            var area = circle.Members.Single(x => x.Name == "Area");
            Assert.Same(shapes, circle.Submodule);
            Assert.Same(circle, area.ImplementingType);
            Assert.Equal(setup.Model.DependenciesPerMember.Count, model.DependenciesPerMember.Count);
            Assert.Equal(setup.Model.DependenciesPerSubmoduleOut.Values.Sum(x => x.Count), model.DependenciesPerSubmoduleOut.Values.Sum(x => x.Count));
            // Dependencies on framework code survive too: Shapes keeps an outgoing dependency
            // whose target type sits in the System namespace.
            Assert.Contains(model.DependenciesPerSubmoduleOut[shapes], x => x.Target.ImplementingType.Submodule.FullName == "System");
            var instructions = model.InstructionCache.GetInstructions(area);
            // The original member is found by Equals because the copy is a different object; both
            // must yield the same op-code sequence.
            Assert.Equal(setup.Model.InstructionCache.GetInstructions(setup.Model.DependenciesPerMember.Keys.Cast<MemberDescriptor>().Single(x => x.Equals(area))).Select(x => x.OpCode), instructions.Select(x => x.OpCode));
            // Operands come back as descriptors, so Area's field access shows up as a
            // MemberDescriptor named _radius.
            Assert.Contains(instructions, x => x.Operand is MemberDescriptor && ((MemberDescriptor)x.Operand).Name == "_radius");

            // Buffer : MemoryStream : Stream : MarshalByRefObject : Object, though only Buffer is analysed
            var buffer = module.Submodules.Single(x => x.FullName == "Samples.Edges").Types.Single(x => x.Name == "Buffer");
            // Metrics is built over the deserialized model alone.
            Assert.Equal(4, new Metrics(model).DepthOfInheritance(buffer));
            model.Add(new TypeDescriptor { Identifier = "added" });
            Assert.Contains(model.DependenciesPerType.Keys, x => x.Identifier == "added");
            model.Clear();
            Assert.Empty(model.DependenciesPerMember);
        }
    }
}
