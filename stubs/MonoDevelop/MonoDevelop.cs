// Stand-in for the MonoDevelop IDE's add-in API (MonoDevelop.Ide, MonoDevelop.Projects,
// MonoDevelop.Components), which is not published as a package. It holds only the members the MonoDevelop
// add-in calls: a workspace with solutions of projects and their output files, a build operation
// to wait for, and a command handler base.
using System.Collections.Generic;
using System.Linq;

namespace MonoDevelop.Core
{
    /// <summary>
    /// An operation that runs in the host; WaitForCompleted blocks until it is done.
    /// </summary>
    public class AsyncOperation
    {
        public void WaitForCompleted()
        {
        }
    }
}

namespace MonoDevelop.Components.Commands
{
    public class CommandInfo
    {
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Handles a command of the add-in manifest: Run when chosen, Update to show its state.
    /// </summary>
    public abstract class CommandHandler
    {
        protected virtual void Run()
        {
        }

        protected virtual void Update(CommandInfo info)
        {
        }
    }
}

namespace MonoDevelop.Projects
{
    public class ConfigurationSelector
    {
        public static readonly ConfigurationSelector Default = new ConfigurationSelector();
    }

    public class Project
    {
        private readonly List<string> _outputFiles = new List<string>();

        public string Name { get; set; }

        public IList<string> OutputFiles { get { return _outputFiles; } }

        public IEnumerable<string> GetOutputFiles(ConfigurationSelector configuration)
        {
            return _outputFiles;
        }
    }

    public class Solution
    {
        private readonly List<Project> _projects = new List<Project>();

        public string FileName { get; set; }

        public IList<Project> Projects { get { return _projects; } }

        public IEnumerable<Project> GetAllProjects()
        {
            return _projects;
        }
    }
}

namespace MonoDevelop.Ide
{
    using MonoDevelop.Core;
    using MonoDevelop.Projects;

    /// <summary>
    /// The solutions open in the host; a build of them completes at once here.
    /// </summary>
    public class Workspace
    {
        private readonly List<Solution> _solutions = new List<Solution>();

        public IList<Solution> Solutions { get { return _solutions; } }

        public IEnumerable<Solution> GetAllSolutions()
        {
            return _solutions.ToList();
        }

        public AsyncOperation Build()
        {
            return new AsyncOperation();
        }
    }

    public static class IdeApp
    {
        private static readonly Workspace TheWorkspace = new Workspace();

        public static Workspace Workspace { get { return TheWorkspace; } }
    }
}
