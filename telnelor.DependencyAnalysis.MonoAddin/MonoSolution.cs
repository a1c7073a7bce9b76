/*
 * Loads the first open workspace solution into the shared ISolution shape and runs workspace
 * builds. Refresh must run before FileName or Projects are read. Build blocks until the build
 * finishes and then calls BuildFinished.
 */
using System;
using System.Linq;
using MonoDevelop.Ide;
using telnelor.DependencyAnalysis.CommonAddin.Models;

namespace telnelor.DependencyAnalysis.MonoAddin
{
    public class MonoSolution : ISolution
    {
        public Action BuildFinished { get; set; }
        private MonoDevelop.Projects.Solution _solution;

        public string FileName { get; private set; }

        public System.Collections.Generic.IList<IProject> Projects { get; private set; }

        public void Refresh ()
        {
            _solution = IdeApp.Workspace.GetAllSolutions ().FirstOrDefault ();
            // With no open solution, FileName and Projects keep their earlier values.
            if (_solution == null) return;
            FileName = _solution.FileName;

            var projects = _solution.GetAllProjects ().ToList ();
            // Projects come out sorted by name, and every one starts selected.
            Projects = projects
                .Where (project => MonoProject.IsClrProject (project))
                .OrderBy (project => project.Name)
                .Select (project => new MonoProject (project)
                {
                    Name = project.Name,
                    IsSelected = true,
                })
                .Cast<IProject>()
                .ToList();
        }

        public void Build ()
        {
            var operation = IdeApp.Workspace.Build ();
            // This blocks the caller, so BuildFinished runs only after the build ends.
            operation.WaitForCompleted ();

            if (BuildFinished != null) BuildFinished ();
        }
    }
}
