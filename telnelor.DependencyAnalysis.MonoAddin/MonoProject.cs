/*
 * Wraps an IDE project as an IProject so shared add-in code can read its name, selection flag and
 * built output path; MonoSolution creates these and sets Name and IsSelected.
 */
using System.Linq;
using MonoDevelop.Core;
using telnelor.DependencyAnalysis.CommonAddin.Models;

namespace telnelor.DependencyAnalysis.MonoAddin
{
    public class MonoProject : IProject
    {
        private readonly MonoDevelop.Projects.Project _project;

        public string Name { get; set; }
        public bool IsSelected { get; set; }

        public string OutputFileName
        {
            // Reads the output of the default configuration and takes the first listed file.
            get { return _project.GetOutputFiles (MonoDevelop.Projects.ConfigurationSelector.Default).FirstOrDefault (); }
        }

        public MonoProject (MonoDevelop.Projects.Project project)
        {
            _project = project;
        }

        public static bool IsClrProject (MonoDevelop.Projects.Project project)
        {
            return true;
        }
    }
}
