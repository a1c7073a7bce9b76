/*
 * Checks the adapters that present the SharpDevelop and MonoDevelop open solution to the analysis.
 * Each test puts a solution into the host's static service, refreshes the adapter, and reads back
 * the file name, the projects and the build callback. Those static services are shared state, so
 * both tests set them before creating an adapter.
 */
using System.Linq;
using ICSharpCode.SharpDevelop.Project;
using MonoDevelop.Ide;
using telnelor.DependencyAnalysis.MonoAddin;
using telnelor.DependencyAnalysis.SdAddin;
using Xunit;

namespace DependencyAnalysis.Tests
{
    public class HostAddinTests
    {
        [Fact]
        public void SharpDevelopSolutionListsManagedProjectsAndBuilds()
        {
            var open = new Solution { FileName = "open.sln" };
            open.Projects.Add(new Project { Name = "Zeta", Language = "C#", OutputAssemblyFullPath = "/out/Zeta.dll" });
            // With an empty language this project is left out of the list, as IsClrProject
            // confirms below.
            open.Projects.Add(new Project { Name = "Docs", Language = "", OutputAssemblyFullPath = "/out/Docs" });
            open.Projects.Add(new Project { Name = "Alpha", Language = "VBNet", OutputAssemblyFullPath = "/out/Alpha.dll" });
            ProjectService.OpenSolution = open;

            var solution = new SdSolution(null);
            solution.Refresh();
            Assert.Equal("open.sln", solution.FileName);
            // Projects come back sorted by name rather than in the order they were added, and all
            // of them start selected.
            Assert.Equal(new[] { "Alpha", "Zeta" }, solution.Projects.Select(x => x.Name));
            Assert.Equal(new[] { "/out/Alpha.dll", "/out/Zeta.dll" }, solution.Projects.Select(x => x.OutputFileName));
            Assert.All(solution.Projects, x => Assert.True(x.IsSelected));
            Assert.False(SdProject.IsClrProject(open.Projects[1]));

            var finished = false;
            solution.BuildFinished = () => finished = true;
            // BuildFinished is checked as soon as Build returns, so the callback has to have run
            // by then.
            solution.Build();
            Assert.True(finished);

            // With no open solution, Refresh keeps the previous project list rather than emptying
            // it.
            ProjectService.OpenSolution = null;
            solution.Refresh();
            Assert.Equal(2, solution.Projects.Count);
        }

        [Fact]
        public void MonoDevelopSolutionListsProjectsAndBuilds()
        {
            var open = new MonoDevelop.Projects.Solution { FileName = "open.sln" };
            var zeta = new MonoDevelop.Projects.Project { Name = "Zeta" };
            zeta.OutputFiles.Add("/out/Zeta.dll");
            open.Projects.Add(zeta);
            open.Projects.Add(new MonoDevelop.Projects.Project { Name = "Alpha" });
            IdeApp.Workspace.Solutions.Clear();
            IdeApp.Workspace.Solutions.Add(open);

            var solution = new MonoSolution();
            solution.Refresh();
            Assert.Equal("open.sln", solution.FileName);
            Assert.Equal(new[] { "Alpha", "Zeta" }, solution.Projects.Select(x => x.Name));
            // A project without output files reports null as its output file name but is still
            // listed.
            Assert.Equal(new[] { null, "/out/Zeta.dll" }, solution.Projects.Select(x => x.OutputFileName));
            Assert.All(solution.Projects, x => Assert.True(x.IsSelected));

            var finished = false;
            solution.BuildFinished = () => finished = true;
            solution.Build();
            Assert.True(finished);
        }
    }
}
