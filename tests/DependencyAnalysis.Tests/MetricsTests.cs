/*
 * Checks metric values computed over the analysed sample assemblies, from the package metrics of
 * submodules and modules down to types and single members. The expected numbers follow from the
 * small sample classes named in the asserts. Every test reads the same shared analysis through
 * Analysed.Samples.
 */
using Samples.Logic;
using Samples.Shapes;
using Xunit;

namespace DependencyAnalysis.Tests
{
    public class MetricsTests
    {
        private static Metrics Metrics
        {
            get { return Analysed.Samples.Metrics; }
        }

        [Fact]
        public void PackageMetricsOfSubmodules()
        {
            var shapes = Analysed.Submodule("Samples.Shapes");
            var logic = Analysed.Submodule("Samples.Logic");
            // Logic uses Shapes and System; Shapes uses System and is used by Logic
            Assert.Equal(1, Metrics.AfferentCoupling(shapes));
            Assert.Equal(1, Metrics.EfferentCoupling(shapes));
            // 0.5 matches one outgoing coupling over one incoming plus one outgoing, 1 / (1 + 1);
            // Logic has no incoming coupling, hence 1.0.
            Assert.Equal(0.5, Metrics.Instability(shapes));
            Assert.Equal(1.0, Metrics.Instability(logic));
            // Abstractness 0.5 and instability 0.5 add up to 1, the main sequence itself, so the
            // distance below is 0.
            Assert.Equal(0.5, Metrics.Abstractness(shapes));
            Assert.Equal(0.0, Metrics.DistanceFromMainSequence(shapes));
            Assert.Equal(0.0, Metrics.DistanceFromMainSequence(logic));
            // Shape->IShape, Circle->Shape, Circle->IShape, Square->Shape, Square->IShape over 4 types
            Assert.Equal(1.5, Metrics.RelationalCohesion(shapes));
            Assert.Equal(1.0, Metrics.RelationalCohesion(logic));
        }

        [Fact]
        public void PackageMetricsOfModules()
        {
            var module = Analysed.Submodule("Samples.Shapes").Module;
            // No other module uses the samples module, so its afferent coupling is 0 and its
            // instability 1.0.
            Assert.Equal(0, Metrics.AfferentCoupling(module));
            Assert.Equal(1.0, Metrics.Instability(module));
            // Only a range is asserted: some, but less than half, of the module's types count as
            // abstract.
            Assert.True(Metrics.Abstractness(module) > 0 && Metrics.Abstractness(module) < 0.5);
        }

        [Fact]
        public void TypeMetrics()
        {
            var circle = Analysed.Type<Circle>();
            Assert.Equal(1, Metrics.NumberOfFields(circle));
            Assert.Equal(3, Metrics.NumberOfMethods(circle));
            Assert.Equal(2, Metrics.NumberOfOverriddenMethods(circle));
            Assert.Equal(2, Metrics.DepthOfInheritance(circle));
            // The last argument rounds both sides to 6 decimals, since 4/3 has no exact binary
            // form.
            Assert.Equal(4.0 / 3, Metrics.SpecializationIndex(circle), 6);
            Assert.Equal(1, Metrics.NumberOfInterfaces(circle));
            Assert.Equal(2, Metrics.NumberOfChildren(Analysed.Type<Shape>()));
            // Circle and Square implement IShape through Shape
            Assert.Equal(1, Metrics.NumberOfChildren(Analysed.Type<IShape>()));
            // ctor and Area use _radius, Describe does not
            Assert.Equal(1.0 / 3, Metrics.LackOfCohesion(circle), 6);
            // Shape..ctor, Shape.Describe, String.Concat
            Assert.Equal(3, Metrics.AssociationBetweenClasses(circle));
            Assert.Equal(1, Metrics.AfferentCoupling(circle));
            // A type's instruction count is the sum over its three methods.
            Assert.Equal(Metrics.NumberOfInstructions(Analysed.Member<Circle>("Area")) + Metrics.NumberOfInstructions(Analysed.Member<Circle>("Describe")) + Metrics.NumberOfInstructions(Analysed.Member<Circle>(".ctor")),
                Metrics.NumberOfInstructions(circle));
        }

        [Fact]
        public void MemberMetrics()
        {
            var classify = Analysed.Member<Calculator>("Classify");
            // Classify nests its branches two deep, while Area has no nesting at all.
            Assert.Equal(2, Metrics.NestingDepth(classify));
            Assert.Equal(0, Metrics.NestingDepth(Analysed.Member<Circle>("Area")));
            // 1 + two brfalse.s + three br.s to the shared return
            Assert.Equal(6, Metrics.CyclomaticComplexity(classify));
            Assert.Equal(1, Metrics.NumberOfParameters(classify));
            Assert.Equal(3, Metrics.NumberOfVariables(classify));
            // Circle..ctor, and Circle and Double as return and parameter types
            Assert.Equal(3, Metrics.EfferentCoupling(Analysed.Member<Calculator>("Make")));
            // The constructor is used from one place outside Circle.
            Assert.Equal(1, Metrics.AfferentCoupling(Analysed.Member<Circle>(".ctor")));
        }
    }
}
