/*
 * Bundles one dependency model with an analyzer, verifier and metrics built over it, and starts
 * analysis of modules given either as file names or as loaded assemblies.
 */
using System.Collections.Generic;
using System.Reflection;

using DependencyAnalysis.DataModel;
using DependencyAnalysis.Internal;

namespace DependencyAnalysis
{
    public class Setup
    {
        public IDependencyModel Model { get; private set; }
        public IAnalyzer Analyzer { get; private set; }
        public IVerifier Verifier { get; private set; }
        public Metrics Metrics { get; private set; }

        /// <summary>
        /// Private so that instances come only from BuildStandardSetup, which sets every property.
        /// </summary>
        private Setup()
        {
            // use static Build
        }

        public static Setup BuildStandardSetup()
        {
            var model = new DependencyModel();
            // All three services receive the same model instance.
            return new Setup { Model = model, Analyzer = new Analyzer(model), Verifier = new Verifier(model), Metrics = new Metrics(model) };
        }

        /// <summary>
        /// Building a setup analyzes nothing; analysis runs only when one of these overloads is
        /// called.
        /// </summary>
        public void StartAnalysis(IEnumerable<string> projectModuleFiles)
        {
            Analyzer.BuildDependencies(projectModuleFiles);
        }

        public void StartAnalysis(IEnumerable<Assembly> projectModules)
        {
            Analyzer.BuildDependencies(projectModules);
        }
    }
}
