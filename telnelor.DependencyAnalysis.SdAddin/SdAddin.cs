/*
 * Integrates with SharpDevelop: a menu command opens a view whose ElementHost wraps a WPF
 * AddinWindow, whose data context is an AddinModel over an SdSolution adapter. SdSolution re-reads
 * the open solution on Refresh, keeps only projects that report a language, sorts them by name and
 * wraps each as a selected SdProject. Build starts a workbench build and raises BuildFinished from
 * its callback. SdProject exposes the output assembly path, falling back to an empty string when
 * the lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.Core;
using ICSharpCode.SharpDevelop.Gui;
using ICSharpCode.SharpDevelop.Project;
using System.Windows.Forms.Integration;
using telnelor.DependencyAnalysis.CommonAddin;
using telnelor.DependencyAnalysis.CommonAddin.Models;
using IProject = telnelor.DependencyAnalysis.CommonAddin.Models.IProject;

namespace telnelor.DependencyAnalysis.SdAddin
{
	public class AddinMenuCommand : AbstractMenuCommand
	{
		public override void Run()
		{
			// Each run constructs a new ToolWindow, so every invocation opens a separate view with
			// its own model.
			WorkbenchSingleton.Workbench.ShowView(new ToolWindow());
		}

	}

    public class ToolWindow : AbstractViewContent
    {
        private readonly ElementHost _addinHost;
        private readonly AddinWindow _addinWindow;

        public override object Control
        {
            get
            {
                // The workbench receives the Windows Forms ElementHost rather than the WPF window
                // itself.
                return _addinHost;
            }
        }

        public ToolWindow()
        {
            TitleName = "DependencyAnalysis (Example Labs)";

            // The adapter captures the solution open at construction; Refresh later replaces it
            // with whatever is open then.
            _addinWindow = new AddinWindow
            {
                DataContext = new AddinModel(new SdSolution(ProjectService.OpenSolution)),
            };

            _addinHost = new ElementHost
            {
                Child = _addinWindow
            };
        }
    }

    public class SdSolution : ISolution
    {
        private Solution _sdSolution;
        /// <summary>
        /// Invoked by Callback after each build; when null, nobody is notified.
        /// </summary>
        public Action BuildFinished { get; set;  }

        public string FileName
        {
            get
            {
                return _sdSolution.FileName;
            }
        }

        /// <summary>
        /// Remains null until Refresh runs while a solution is open.
        /// </summary>
        public IList<IProject> Projects { get; private set; }

        public SdSolution(Solution solution)
        {
            _sdSolution = solution;
        }

        public void Refresh()
        {
            // Re-reading here picks up a solution opened or switched after construction.
            _sdSolution = ProjectService.OpenSolution;
            // With no solution open, the projects stay as they are.
            if (_sdSolution == null)
                return;
            var projects = _sdSolution.Projects.ToList();
            var clrProjects = projects.Where(project => SdProject.IsClrProject(project));
            // Projects named "B" then "A" come out as A, B, and every one starts selected.
            var configuredAndOrderedProjects = clrProjects.OrderBy(project => project.Name).Select(project => new SdProject(project)
            {
                Name = project.Name, 
                IsSelected = true,
            });
            Projects = configuredAndOrderedProjects.Cast<IProject>().ToList();
        }

        public void Build()
        {
            // Builds whichever solution was stored last, from the constructor or the latest
            // Refresh.
            BuildEngine.BuildInGui(_sdSolution, new BuildOptions(BuildTarget.Build, Callback));
        }

        private void Callback(BuildResults results)
        {
            // Copying to a local keeps the null check and the call on the same delegate.
            var buildFinished = BuildFinished;
            if (buildFinished != null)
            {
                buildFinished();
            }
        }
    }

    public class SdProject : IProject
    {
        private readonly ICSharpCode.SharpDevelop.Project.IProject _sdProject;
        public string Name { get; set; }
        public bool IsSelected { get; set; }

        public string OutputFileName
        {
            get
            {
                return GetAssemblyPath(_sdProject);
            }
        }

        public SdProject(ICSharpCode.SharpDevelop.Project.IProject project)
        {
            _sdProject = project;
        }

        public static bool IsClrProject(ICSharpCode.SharpDevelop.Project.IProject project)
        {
            // A null, empty or whitespace Language marks a project as non-CLR, so Refresh drops
            // it.
            return !string.IsNullOrWhiteSpace(project.Language);
        }

        private static string GetAssemblyPath(ICSharpCode.SharpDevelop.Project.IProject project)
        {
            try
            {
                // Any exception from this property yields an empty string instead of propagating.
                return project.OutputAssemblyFullPath;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
