/*
 * Drives the rules editor model the way its window does. Rules are added, edited, selected, run
 * and removed through its commands, and their C# source is compiled and run against the analysed
 * samples model. Rules persist in a CommonTests.serialized file beside the assembly holding
 * CommonTestsModel, and a new model instance reads them back with Load. That file is shared by
 * every test here, so Dispose deletes it after each test and no test sees rules left by another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using telnelor.DependencyAnalysis.CommonAddin.Models;
using Xunit;

namespace DependencyAnalysis.Tests
{
    public class RulesTests : IDisposable
    {
        /// <summary>
        /// This is the file that Load reads, as the first test shows, so the tests can seed it and
        /// Dispose can remove it.
        /// </summary>
        private static readonly string RulesFile = Path.Combine(Path.GetDirectoryName(typeof(CommonTestsModel).Assembly.Location), "CommonTests.serialized");

        /// <summary>
        /// xUnit creates a fresh instance for each test and disposes it afterwards, so the deletion
        /// happens after every test.
        /// </summary>
        public void Dispose()
        {
            File.Delete(RulesFile);
        }

        /// <summary>
        /// Binds the samples model so rules can run, then adds one rule, sets its source and
        /// selects it, so the run and remove commands act on it.
        /// </summary>
        private static CommonTestsModel WithRule(string source, out IRuleDescriptor rule)
        {
            var model = new CommonTestsModel { Model = Analysed.Samples.Model };
            model.AddCommand.Execute(null);
            rule = model.Rules.Last();
            rule.Source = source;
            model.SelectedRule = rule;
            return model;
        }

        [Fact]
        public void LoadReadsTheRulesFile()
        {
            var rules = new[] { new RuleDescriptor { Source = "Assert.IsTrue(true);" }, new RuleDescriptor { Source = "Assert.IsFalse(false);" } };
            // The file is written directly, so Load is tested apart from anything the model saves.
            using (var file = File.Create(RulesFile))
                new DataContractSerializer(typeof(RuleDescriptor[]), null, int.MaxValue, true, true, null).WriteObject(file, rules);
            // a second window in the same process loads them too
            foreach (var window in new[] { 1, 2 })
            {
                var model = new CommonTestsModel();
                model.Load();
                // Rules load in file order with their source intact.
                Assert.Equal(new[] { "Assert.IsTrue(true);", "Assert.IsFalse(false);" }, model.Rules.Select(x => x.Source));
            }
        }

        [Fact]
        public void RulesAreKeptForTheNextWindow()
        {
            IRuleDescriptor rule;
            var model = WithRule("Assert.IsTrue(true);", out rule);
            // Running the rule stores its Success state, which the next model must read back.
            model.RunSelectedCommand.Execute(null);
            model.AddCommand.Execute(null);
            model.AddCommand.Execute(null);
            model.SelectedRule = model.Rules.Last();
            // The last rule, still empty, is removed, leaving the first rule and one rule without
            // source.
            model.RemoveCommand.Execute(null);

            var next = new CommonTestsModel();
            next.Load();
            // No save is called, yet the second model loads both remaining rules and the first
            // rule's state.
            Assert.Equal(new[] { "Assert.IsTrue(true);", null }, next.Rules.Select(x => x.Source));
            Assert.Equal(RunState.Success, next.Rules.First().State);
        }

        [Fact]
        public void ButtonsAreToldWhenTheyMayRun()
        {
            var model = new CommonTestsModel();
            var raised = new List<string>();
            model.RunSelectedCommand.CanExecuteChanged += (sender, e) => raised.Add("run");
            model.RunAllCommand.CanExecuteChanged += (sender, e) => raised.Add("run all");
            model.RemoveCommand.CanExecuteChanged += (sender, e) => raised.Add("remove");
            // Between them, assigning the model, adding a rule and selecting it must prompt each
            // button to re-query CanExecute; only the set of raised events is checked, not how
            // often or in what order.
            model.Model = Analysed.Samples.Model;
            model.AddCommand.Execute(null);
            model.SelectedRule = model.Rules.Single();
            Assert.Equal(new[] { "remove", "run", "run all" }, raised.Distinct().OrderBy(x => x));
        }

        [Fact]
        public void AddAndRemoveRules()
        {
            IRuleDescriptor rule;
            var model = WithRule("", out rule);
            model.AddCommand.Execute(null);
            Assert.Equal(2, model.Rules.Count());
            Assert.True(model.RemoveCommand.CanExecute(null));
            // Remove acts on the selected rule, the one from WithRule, not the one just added.
            model.RemoveCommand.Execute(null);
            Assert.DoesNotContain(rule, model.Rules);
            Assert.Single(model.Rules);
            // Remove is disabled once its selected rule is gone.
            Assert.False(model.RemoveCommand.CanExecute(null));
        }

        [Fact]
        public void RunningRulesSetsTheirStateAndResults()
        {
            IRuleDescriptor rule;
            // Rule source is C# that can use Model, Metrics, Verifier and Assert; this one passes
            // when exactly one module is part of the project.
            var model = WithRule("Assert.AreEqual(2, Model.DependenciesPerModule.Keys.Count(x => ((ModuleDescriptor)x).IsPartOfProject) + 1);", out rule);
            model.RunSelectedCommand.Execute(null);
            Assert.Equal(RunState.Success, rule.State);

            rule.Source = "Assert.AreEqual(3, Metrics.NumberOfFields((TypeDescriptor)Model.DependenciesPerType.Keys.First(x => x.FullName == \"Samples.Shapes.Circle\")));";
            model.RunSelectedCommand.Execute(null);
            // A failed assertion sets state Assert and puts the expected and actual values into
            // Results; Circle has 1 field, not 3.
            Assert.Equal(RunState.Assert, rule.State);
            Assert.Equal("expected: 3 , actual: 1", rule.Results);

            rule.Source = "Verifier.VerifyFrameworkModules(new[] { \"mscorlib\" });";
            model.RunSelectedCommand.Execute(null);
            Assert.Equal(RunState.Success, rule.State);
            // A passing rule leaves Results null.
            Assert.Null(rule.Results);

            rule.Source = "Assert.IsTrue(undefinedName);";
            model.RunSelectedCommand.Execute(null);
            Assert.Equal(RunState.Exception, rule.State);
            // Source that does not compile sets state Exception, and the message naming the
            // unknown identifier goes into Results.
            Assert.Contains("undefinedName", rule.Results);
            // the code compiled before the edit is not run again
            model.RunSelectedCommand.Execute(null);
            Assert.Equal(RunState.Exception, rule.State);

            // a warning alone does not reject a rule
            rule.Source = "int unused; Assert.IsTrue(true);";
            model.RunSelectedCommand.Execute(null);
            Assert.Equal(RunState.Success, rule.State);
        }

        [Fact]
        public void RunAllRunsEveryRuleAndNeedsAModel()
        {
            IRuleDescriptor passing, failing;
            var model = WithRule("Assert.IsTrue(true);", out passing);
            model.AddCommand.Execute(null);
            failing = model.Rules.Last();
            failing.Source = "Assert.IsTrue(false);";
            // Run All sets each rule's state on its own, so the failing rule does not stop the
            // passing one from succeeding.
            model.RunAllCommand.Execute(null);
            Assert.Equal(RunState.Success, passing.State);
            Assert.Equal(RunState.Assert, failing.State);

            var empty = new CommonTestsModel();
            empty.AddCommand.Execute(null);
            empty.SelectedRule = empty.Rules.First();
            // Without an analysed model neither run command is enabled, even with a rule selected.
            Assert.False(empty.RunAllCommand.CanExecute(null));
            Assert.False(empty.RunSelectedCommand.CanExecute(null));
        }
    }
}
