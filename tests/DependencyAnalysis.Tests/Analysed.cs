using System.IO;
using System.Linq;
using DependencyAnalysis;
using DependencyAnalysis.DataModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DependencyAnalysis.Tests
{
    /// <summary>
    /// The sample assembly analysed once through Setup, as a user of the library does it.
    /// </summary>
    public static class Analysed
    {
        private static Setup _samples;

        public static Setup Samples
        {
            get
            {
                return _samples ?? (_samples = Fresh());
            }
        }

        /// <summary>
        /// A new analysis of the samples; what reads descriptors through the builder's cache needs
        /// the latest analysis to be of the samples.
        /// </summary>
        public static Setup Fresh()
        {
            var setup = Setup.BuildStandardSetup();
            setup.StartAnalysis(new[] { Path.GetFullPath(typeof(Samples.Shapes.Shape).Assembly.Location) });
            return setup;
        }

        public static TypeDescriptor Type<T>(Setup setup = null)
        {
            return (setup ?? Samples).Model.DependenciesPerType.Keys.Cast<TypeDescriptor>().Single(x => x.FullName == typeof(T).FullName);
        }

        public static SubmoduleDescriptor Submodule(string name)
        {
            return Samples.Model.DependenciesPerSubmodule.Keys.Cast<SubmoduleDescriptor>()
                .Single(x => x.FullName == name && x.Module.IsPartOfProject);
        }

        public static MemberDescriptor Member<T>(string name)
        {
            return Type<T>().Members.Single(x => x.Name == name);
        }
    }
}
