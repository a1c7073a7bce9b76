/*
 * Analyses the assemblies named by the arguments with the standard setup, then prints each project
 * module, its submodules sorted by name, their types with member counts, and the submodules each
 * one depends on.
 */
using System;
using System.IO;
using System.Linq;
using DependencyAnalysis;
using DependencyAnalysis.DataModel;

namespace Example
{
    /// <summary>
    /// Analyses the assemblies named on the command line and prints what the model holds.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: mono Example.exe ASSEMBLY...");
                // No assembly given: the usage text is printed and exit code 1 is returned instead
                // of 0.
                return 1;
            }
            var setup = Setup.BuildStandardSetup();
            setup.StartAnalysis(args.Select(Path.GetFullPath));
            // Only modules of the analysed project are printed; referenced modules appear only as
            // dependency targets.
            var modules = setup.Model.DependenciesPerModule.Keys.Cast<ModuleDescriptor>().Where(x => x.IsPartOfProject);
            foreach (var module in modules)
            {
                Console.WriteLine("module " + module.Name);
                foreach (var submodule in module.Submodules.OrderBy(x => x.FullName))
                {
                    Console.WriteLine("  submodule " + submodule.FullName);
                    foreach (var type in submodule.Types.OrderBy(x => x.FullName))
                        Console.WriteLine("    type " + type.FullName + " (" + type.Members.Count + " members)");
                    // Each dependency target is reduced to the submodule of its implementing type
                    // and deduplicated, so a submodule used many times is listed once.
                    foreach (var dependency in setup.Model.DependenciesPerSubmoduleOut[submodule]
                                 .Select(x => x.Target.ImplementingType.Submodule).Distinct().OrderBy(x => x.FullName))
                        Console.WriteLine("    depends on " + dependency.Module.Name + ": " + dependency.FullName);
                }
            }
            return 0;
        }
    }
}
