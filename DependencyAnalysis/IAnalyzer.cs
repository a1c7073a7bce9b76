using System.Collections.Generic;
using System.Reflection;


namespace DependencyAnalysis
{
   /// <summary>
   /// Fills the dependency model from assemblies, given either as files or as loaded Assembly
   /// objects.
   /// </summary>
   public interface IAnalyzer
   {
      /// <summary>
      /// Builds the dependency model for the assemblies referenced by the filenames.
      /// </summary>
      /// <param name="assemblyFiles">Contains all files that are part to the dependency model.</param>
      void BuildDependencies(IEnumerable<string> assemblyFiles);

      /// <summary>
      /// Builds the dependency model for the assemblies.
      /// </summary>
      /// <param name="assemblies">Contains all assemblies part to the dependency model.</param>
      void BuildDependencies(IEnumerable<Assembly> assemblies);
   }
}
