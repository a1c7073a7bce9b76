/*
 * Checks the dependency verifier over the analysed samples. RefersTo answers yes or no for types,
 * assemblies and descriptors, while each Verify method tested here throws a DependencyException
 * when the samples break its rule. Every failing case goes through Violates, which also requires
 * the offender's name in the message, so the tests show both that a rule fails and why. Logic
 * refers to Shapes through Calculator.Make but not the other way round, and several asserts build
 * on that one dependency.
 */
using System;
using System.Linq;
using DependencyAnalysis.DataModel;
using Samples.Logic;
using Samples.Shapes;
using Xunit;

namespace DependencyAnalysis.Tests
{
    public class VerifierTests
    {
        private static IVerifier Verifier
        {
            get { return Analysed.Samples.Verifier; }
        }

        private static SubmoduleDescriptor Logic
        {
            get { return Analysed.Submodule("Samples.Logic"); }
        }

        private static SubmoduleDescriptor Shapes
        {
            get { return Analysed.Submodule("Samples.Shapes"); }
        }

        /// <summary>
        /// A failure for some other reason does not pass, because the message must name the
        /// expected offender.
        /// </summary>
        private static void Violates(string offender, Action check)
        {
            var exception = Assert.Throws<DependencyException>(check);
            Assert.Contains(offender, exception.Message);
        }

        [Fact]
        public void RefersToTypesAssembliesAndDescriptors()
        {
            Assert.True(Verifier.RefersTo(typeof(Calculator), typeof(Circle)));
            Assert.False(Verifier.RefersTo(typeof(Circle), typeof(Calculator)));
            // At assembly level, the samples assembly refers to the one holding object.
            Assert.True(Verifier.RefersTo(typeof(Calculator).Assembly, typeof(object).Assembly));
            Assert.True(Verifier.RefersTo(Analysed.Member<Calculator>("Make"), Analysed.Member<Circle>(".ctor")));
            Assert.True(Verifier.RefersTo(Analysed.Type<Calculator>(), Analysed.Type<Circle>()));
            Assert.True(Verifier.RefersTo(Logic, Shapes));
            Assert.False(Verifier.RefersTo(Shapes, Logic));
            Assert.True(Verifier.RefersTo(Logic.Module, Analysed.Samples.Model.DependenciesPerModule.Keys.Cast<ModuleDescriptor>().Single(x => x.FullName == "mscorlib")));
            // Null on either side is rejected with ArgumentNullException rather than answered with
            // false.
            Assert.Throws<ArgumentNullException>(() => Verifier.RefersTo(null, Shapes));
            Assert.Throws<ArgumentNullException>(() => Verifier.RefersTo<SubmoduleDescriptor>(Logic, null));
        }

        [Fact]
        public void DoesNotReferToAccessTypeAndOtherReferrers()
        {
            Verifier.VerifyDoesNotReferTo(Shapes, Logic);
            // The message names Make, the member whose reference breaks the rule.
            Violates("Make", () => Verifier.VerifyDoesNotReferTo(Logic, Shapes));

            // The allowed abstraction types are combined as flags; with all three allowed Logic
            // passes, and with Interface alone Make's access fails.
            Verifier.VerifyAccessType(Logic, Shapes, AbstractionType.Interface | AbstractionType.Abstract | AbstractionType.Concrete);
            Violates("Make", () => Verifier.VerifyAccessType(Logic, Shapes, AbstractionType.Interface));

            // Logic is an allowed referrer of Circle, so the check passes; with an empty list,
            // Make becomes an unexpected referrer.
            Verifier.VerifyNoOtherReferrers(new IDescriptor[] { Logic }, Analysed.Type<Circle>());
            Violates("Make", () => Verifier.VerifyNoOtherReferrers(new IDescriptor[0], Analysed.Type<Circle>()));
            Assert.Throws<ArgumentNullException>(() => Verifier.VerifyNoOtherReferrers(null, Analysed.Type<Circle>()));
        }

        [Fact]
        public void SubmodulesInModule()
        {
            var module = Logic.Module;
            // The list must match the module's submodules: leaving Shapes out names it in the
            // error, and a module unknown to the model gives ArgumentException.
            Verifier.VerifySubmodulesInModule(module, module.Submodules.ToList());
            Violates("Samples.Shapes", () => Verifier.VerifySubmodulesInModule(module, module.Submodules.Where(x => x != Shapes)));
            Assert.Throws<ArgumentException>(() => Verifier.VerifySubmodulesInModule(new ModuleDescriptor { Identifier = "none" }, new SubmoduleDescriptor[0]));
        }

        [Fact]
        public void ForeignAndFrameworkModules()
        {
            var geometry = typeof(telnelor.GeometryWpf.ComputationalRectangle).Assembly;
            // Foreign modules can be named either by string or by assembly.
            Verifier.VerifyForeignModules(new[] { "telnelor.GeometryWpf" });
            Verifier.VerifyForeignModules(new[] { geometry });
            // A forbidden reference is reported with the referring type and the module it reaches.
            Violates("Forbidden module: Samples.Logic.Calculator refers to telnelor.GeometryWpf", () => Verifier.VerifyForeignModules(new string[0]));
            // Listing an assembly the samples never use fails too, so the allowed list must match
            // exactly what is referenced.
            Violates("Unreferenced module: xunit.assert", () => Verifier.VerifyForeignModules(new[] { geometry, typeof(Assert).Assembly }));

            Verifier.VerifyFrameworkModules(new[] { "mscorlib" });
            Verifier.VerifyFrameworkModules(new[] { typeof(object).Assembly });
            // Framework modules such as mscorlib are checked the same way, by name or by assembly.
            Violates("refers to mscorlib", () => Verifier.VerifyFrameworkModules(new string[0]));
        }

        [Fact]
        public void Versatility()
        {
            // the array type of a parameter is a type of its submodule too
            var shapeArray = Analysed.Samples.Model.DependenciesPerType.Keys.Single(x => x.FullName == "Samples.Shapes.IShape[]");
            // Shape passes, while Circle fails with a message naming its only referrer.
            Verifier.VerifyVersatility(Analysed.Type<Shape>());
            Violates("Samples.Shapes.Circle is only referenced by", () => Verifier.VerifyVersatility(Analysed.Type<Circle>()));

            // The listed types are exempt; dropping Square from the list makes its lack of
            // referrers an error.
            Verifier.VerifyVersatility(Shapes, new[] { Analysed.Type<Circle>(), Analysed.Type<Square>(), shapeArray });
            Violates("Samples.Shapes.Square is not referenced", () => Verifier.VerifyVersatility(Shapes, new[] { Analysed.Type<Circle>(), shapeArray }));

            var project = Logic.Module;
            var others = project.Submodules.Where(x => x != Shapes).Cast<IDescriptor>().Concat(new[] { shapeArray });
            // The project-wide form takes one exemption list of submodules and types; without
            // Circle and Square in it, Square is reported.
            Verifier.VerifyVersatilityForProject(others.Concat(new IDescriptor[] { Analysed.Type<Circle>(), Analysed.Type<Square>() }));
            Violates("Samples.Shapes.Square", () => Verifier.VerifyVersatilityForProject(others));
        }

        [Fact]
        public void MembersAreUsed()
        {
            // Circle passes at private visibility, while Calculator's public Classify is reported
            // as unused.
            Verifier.VerifyMembersAreUsed(Analysed.Type<Circle>(), NodeVisibility.Private);
            Violates("Classify", () => Verifier.VerifyMembersAreUsed(Analysed.Type<Calculator>(), NodeVisibility.Public));
        }

        [Fact]
        public void VerifyThatAndReport()
        {
            // The second lambda narrows the check to Logic's types, so Circle is never tested and
            // the assumption holds.
            Verifier.VerifyThat<TypeDescriptor>((type, state) => type.Name != "Circle", type => type.Submodule == Logic);
            // A message set on the state object is added to the failure text after the type name.
            Violates("Samples.Shapes.Circle violates assumption too round", () => Verifier.VerifyThat<TypeDescriptor>((type, state) =>
            {
                state.Message = "too round";
                return type.Name != "Circle";
            }));

            var all = Verifier.Report<TypeDescriptor>((type, state) => type.AbstractionType == AbstractionType.Interface);
            Assert.Contains(all, x => x.Item1.FullName == "Samples.Shapes.IShape");
            // Filters.MyTypes limits the report to the project's own types, leaving framework
            // interfaces out of the result.
            var mine = Verifier.Report<TypeDescriptor>((type, state) => type.AbstractionType == AbstractionType.Interface, Filters.MyTypes);
            Assert.Equal(new[] { "Samples.Edges.I", "Samples.Liskov.IArea", "Samples.Shapes.IShape" }, mine.Select(x => x.Item1.FullName).OrderBy(x => x));
        }
    }
}
