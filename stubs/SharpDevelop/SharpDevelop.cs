// Stand-in for the SharpDevelop IDE's add-in API (ICSharpCode.Core and ICSharpCode.SharpDevelop),
// which is not published as a package. It holds only the members the SharpDevelop add-in calls: a project
// service with an open solution of projects, a build that calls back, a workbench that shows a
// view, and a menu command base.
using System;
using System.Collections.Generic;

namespace ICSharpCode.Core
{
    /// <summary>
    /// A command the host runs when its menu item is chosen.
    /// </summary>
    public abstract class AbstractMenuCommand
    {
        public abstract void Run();
    }
}

namespace ICSharpCode.SharpDevelop.Gui
{
    public interface IViewContent
    {
        object Control { get; }
        string TitleName { get; set; }
    }

    public abstract class AbstractViewContent : IViewContent
    {
        public abstract object Control { get; }
        public string TitleName { get; set; }
    }

    public interface IWorkbench
    {
        void ShowView(IViewContent content);
    }

    /// <summary>
    /// The host's main window; showing a view is the IDE's own work.
    /// </summary>
    public class Workbench : IWorkbench
    {
        public void ShowView(IViewContent content)
        {
        }
    }

    public static class WorkbenchSingleton
    {
        private static readonly IWorkbench TheWorkbench = new Workbench();

        public static IWorkbench Workbench { get { return TheWorkbench; } }
    }
}

namespace ICSharpCode.SharpDevelop.Project
{
    public interface IProject
    {
        string Name { get; }
        /// <summary>
        /// The programming language; empty for projects that build no managed code.
        /// </summary>
        string Language { get; }
        string OutputAssemblyFullPath { get; }
    }

    public class Project : IProject
    {
        public string Name { get; set; }
        public string Language { get; set; }
        public string OutputAssemblyFullPath { get; set; }
    }

    public class Solution
    {
        private readonly List<IProject> _projects = new List<IProject>();

        public string FileName { get; set; }

        public IList<IProject> Projects { get { return _projects; } }
    }

    /// <summary>
    /// Holds the solution open in the host.
    /// </summary>
    public static class ProjectService
    {
        public static Solution OpenSolution { get; set; }
    }

    public enum BuildTarget
    {
        Build
    }

    public class BuildResults
    {
    }

    public class BuildOptions
    {
        public BuildOptions(BuildTarget target, Action<BuildResults> callback)
        {
            Callback = callback;
        }

        public Action<BuildResults> Callback { get; private set; }
    }

    /// <summary>
    /// Builds in the host; here the projects' outputs are taken as built, and the callback is
    /// called when the build is done.
    /// </summary>
    public static class BuildEngine
    {
        public static void BuildInGui(Solution solution, BuildOptions options)
        {
            if (options.Callback != null)
                options.Callback(new BuildResults());
        }
    }
}
