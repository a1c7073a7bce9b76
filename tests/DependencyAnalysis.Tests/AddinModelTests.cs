using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using AnalysisHost;
using telnelor.DependencyAnalysis.CommonAddin.Models;
using Xunit;

namespace DependencyAnalysis.Tests
{
    public class AddinModelTests
    {
        private class Project : IProject
        {
            public string Name { get; set; }
            public bool IsSelected { get; set; }
            public string OutputFileName { get; set; }
        }

        private class Solution : ISolution
        {
            public Action BuildFinished { get; set; }
            /// <summary>
            /// A fixed name; no solution file is read.
            /// </summary>
            public string FileName { get { return "samples.sln"; } }
            public IList<IProject> Projects { get; private set; }
            public int Builds;

            public void Refresh()
            {
                var samples = typeof(Samples.Shapes.Shape).Assembly.Location;
                // One real output, one other real assembly and one path that does not exist, all
                // selected.
                Projects = new List<IProject>
                {
                    new Project { Name = "Samples", IsSelected = true, OutputFileName = samples },
                    new Project { Name = "Other", IsSelected = true, OutputFileName = typeof(Xunit.Assert).Assembly.Location },
                    new Project { Name = "Unbuilt", IsSelected = true, OutputFileName = "/nowhere/unbuilt.dll" }
                };
            }

            public void Build()
            {
                Builds++;
                // Called synchronously inside Build, so BuildFinished must be set before Build
                // runs.
                BuildFinished();
            }
        }

        /// <summary>
        /// Stands in for AnalysisHost.exe: reads the module paths from the pipe and answers in the
        /// host's format with a model analysed here.
        /// </summary>
        private static Func<bool> FakeHost(string pipeName, List<string> received)
        {
            var thread = new Thread(() =>
            {
                using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                {
                    pipe.Connect();
                    var input = new StreamReader(pipe);
                    // The exchange is a sync line, one module path per line, another sync line;
                    // the reply is a sync line followed by the serialized result.
                    Assert.Equal(App.Synchronization, input.ReadLine());
                    string line;
                    while ((line = input.ReadLine()) != App.Synchronization)
                        received.Add(line);
                    var setup = Setup.BuildStandardSetup();
                    setup.StartAnalysis(received);
                    setup.Model.InstructionCache.Serialize();
                    var output = new StreamWriter(pipe);
                    output.WriteLine(App.Synchronization);
                    output.Flush();
                    // Unlimited object graph with references preserved, so shared and circular
                    // parts of the model survive.
                    new DataContractSerializer(typeof(AnalysisResult), null, int.MaxValue, true, true, null)
                        .WriteObject(pipe, new AnalysisResult { DependencyModel = setup.Model });
                    pipe.Flush();
                }
            });
            thread.Start();
            // True once the fake host thread has finished.
            return () => !thread.IsAlive;
        }

        [Fact]
        public void RefreshListsTheProjectsAllSelected()
        {
            var addin = new AddinModel(new Solution());
            Assert.Equal(new[] { "Samples", "Other", "Unbuilt" }, addin.Projects.Select(x => x.Name));
            Assert.All(addin.Projects, x => Assert.True(x.IsSelected));
            Assert.True(addin.AnalyseCommand.CanExecute(null));
        }

        [Fact]
        public void AnalysingSendsSelectedOutputsAndHandsTheModelToTheRules()
        {
            var solution = new Solution();
            var addin = new AddinModel(solution);
            // With Other deselected and Unbuilt missing on disk, only the Samples output should be
            // sent.
            addin.Projects[1].IsSelected = false;
            var received = new List<string>();
            addin.StartHost = name => FakeHost(name, received);

            addin.AnalyseCommand.Execute(null);
            // Polls for up to 600 × 100 ms = 60 s, stopping early when the failure status appears.
            for (var i = 0; i < 600 && (addin.IsBusy || addin.Model == null) && addin.Status != "The analysis failed."; i++)
                Thread.Sleep(100);

            Assert.Equal(new[] { typeof(Samples.Shapes.Shape).Assembly.Location }, received);
            // The solution is built exactly once before the analysis.
            Assert.Equal(1, solution.Builds);
            Assert.Null(addin.Status);
            Assert.NotNull(addin.Model);
            Assert.Same(addin.Model, addin.Rules.Model);
            Assert.True(addin.Rules.RunAllCommand.CanExecute(null));
            Assert.Contains(addin.Model.DependenciesPerType.Keys, x => x.FullName == "Samples.Shapes.Circle");
        }

        [Fact]
        public void NothingToAnalyseIsShown()
        {
            var addin = new AddinModel(new Solution());
            foreach (var project in addin.Projects)
                project.IsSelected = project.Name == "Unbuilt";
            // Starting a host would throw, so the status has to come without any host.
            addin.StartHost = name => { throw new InvalidOperationException("no host expected"); };
            addin.AnalyseCommand.Execute(null);
            // Waits up to 100 × 50 ms = 5 s for the command to finish.
            for (var i = 0; i < 100 && addin.IsBusy; i++)
                Thread.Sleep(50);
            Assert.Equal("No output of a selected project was found.", addin.Status);
            Assert.Null(addin.Model);
        }
    }
}
