using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;
using DependencyAnalysis;
using DependencyAnalysis.DataModel;
using DependencyAnalysis.Internal;

namespace telnelor.DependencyAnalysis.CommonAddin.Models
{
	/// <summary>
	/// The data context used to store the rules database,
	/// log the run results, and selected model.
	/// </summary>
	public class CommonTestsModel : ViewModelBase
	{
		/// <summary>
		/// One assert instance is shared by every compiled rule and holds no state between calls.
		/// </summary>
		private readonly IAssert _assert = new RuleAssert();

		private readonly IList<IRuleDescriptor> _rules = new ObservableCollection<IRuleDescriptor>();

		private readonly RelayCommand _removeCommand;
		private readonly RelayCommand _addCommand;
		private readonly RelayCommand _runSelectedCommand;
		private readonly RelayCommand _runAllCommand;

		private IRuleDescriptor _selectedRule;
		private IVerifier _verifier;
		private Metrics _metrics;
		private IDependencyModel _model;

		/// <summary>
		/// The command that is used to run the selected rule
		/// </summary>
		public ICommand RunSelectedCommand { get { return _runSelectedCommand; } }

		/// <summary>
		/// The command that is used to run all the rules
		/// </summary>
		public ICommand RunAllCommand { get { return _runAllCommand; } }

		/// <summary>
		/// The command that is used to remove the selected rule
		/// </summary>
		public ICommand RemoveCommand { get { return _removeCommand; } }

		/// <summary>
		/// The command that is used to add a new rule
		/// </summary>
		public ICommand AddCommand { get { return _addCommand; } }

		/// <summary>
		/// The list of rules
		/// </summary>
		public IEnumerable<IRuleDescriptor> Rules { get { return _rules; } }

		/// <summary>
		/// The currently selected rule
		/// </summary>
		public IRuleDescriptor SelectedRule
		{
			get { return _selectedRule; }
			set
			{
				if (Equals(value, _selectedRule)) return;
				_selectedRule = value;
				RaisePropertyChanged("SelectedRule");
				_runSelectedCommand.RaiseCanExecuteChanged();
				_removeCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// The currently selected model
		/// </summary>
		public IDependencyModel Model
		{
			get { return _model; }
			set
			{
				if (Equals(value, _model)) return;
				_model = value;
				// Verifier and metrics are rebuilt only for a non-null model; both CanExecute
				// checks require Model, so neither command runs without one.
				if (_model != null)
				{
					_verifier = new Verifier(_model);
					_metrics = new MetricsImplementation(_model);
				}
				RaisePropertyChanged("Model");
				_runSelectedCommand.RaiseCanExecuteChanged();
				_runAllCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Ctor
		/// </summary>
		public CommonTestsModel()
		{
			_runAllCommand = new RelayCommand(RunAllExecuted, RunAllCanExecute);
			_runSelectedCommand = new RelayCommand(RunSelectedExecuted, RunSelectedCanExecute);
			_addCommand = new RelayCommand(AddExecuted);
			_removeCommand = new RelayCommand(RemoveExecuted, RemoveCanExecute);
		}

		/// <summary>
		/// The rules database beside the add-in.
		/// </summary>
		private string RulesFile
		{
			get { return Path.GetDirectoryName(GetType().Assembly.Location) + "\\CommonTests.serialized"; }
		}

		/// <summary>
		/// The object graph item limit is lifted so large rule files are not rejected, extension
		/// data is ignored and object references are preserved.
		/// </summary>
		private static DataContractSerializer CreateSerializer()
		{
			return new DataContractSerializer(typeof(RuleDescriptor[]), null, int.MaxValue, true, true, null);
		}

		/// <summary>
		/// Used to load rule data from disk
		/// </summary>
		public void Load()
		{
			try
			{
				RuleDescriptor[] rules;
				using (var reader = new FileStream(RulesFile, FileMode.Open))
					rules = CreateSerializer().ReadObject(reader) as RuleDescriptor[];
				// Clearing happens only after a successful read, so a missing or unreadable file
				// leaves the current rules in place.
				_rules.Clear();
				if(rules == null)
					return;
				foreach (var rule in rules)
				{
					_rules.Add(rule);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Used to store rule data to disk, where Load reads it
		/// </summary>
		private void Save()
		{
			try
			{
				using (var writer = new FileStream(RulesFile, FileMode.Create))
					CreateSerializer().WriteObject(writer, _rules.OfType<RuleDescriptor>().ToArray());
			}
			catch (Exception)
			{
			}
		}

		private void AddExecuted(object obj)
		{
			_rules.Add(new RuleDescriptor());
			Save();
		}

		private bool RemoveCanExecute(object obj)
		{
			return SelectedRule != null;
		}

		private void RemoveExecuted(object obj)
		{
			_rules.Remove(SelectedRule);
			SelectedRule = null;
			Save();
		}

		private bool RunSelectedCanExecute(object obj)
		{
			return SelectedRule != null && Model != null;
		}

		private void RunSelectedExecuted(object obj)
		{
			RunRule(SelectedRule);
			Save();
		}

		private void RunRule(IRuleDescriptor currentRule)
		{
			var compiledRule = currentRule.Compiled;
			try
			{
				// A cached compiled rule is reused unless the state says Uncompiled; a failed
				// compile drops it and sets Exception with the compiler output in Results.
				if (currentRule.State == RunState.Uncompiled || compiledRule == null)
					compiledRule = currentRule.Compiled = RuleCompiler.Compile(currentRule);
			}
			catch (Exception ex)
			{
				currentRule.Compiled = null;
				currentRule.State = RunState.Exception;
				currentRule.Results = ex.Message;
				return;
			}

			try
			{
				// The rule body reads these as properties, so all four must be set before Execute.
				compiledRule.Model = Model;
				compiledRule.Metrics = _metrics;
				compiledRule.Verifier = _verifier;
				compiledRule.Assert = _assert;
				compiledRule.Execute();
			}
			catch (Exception ex)
			{
				// Any exception from the rule body, not only a failed assertion, is recorded as
				// the Assert state.
				currentRule.State = RunState.Assert;
				currentRule.Results = ex.Message;
				return;
			}

			currentRule.State = RunState.Success;
			currentRule.Results = null;
		}

		private bool RunAllCanExecute(object obj)
		{
			return Model != null && Rules != null;
		}

		private void RunAllExecuted(object obj)
		{
			// A snapshot keeps the loop from enumerating the live observable list while rules run.
			var rules = Rules.ToArray();
			foreach (var currentRule in rules)
			{
				RunRule(currentRule);
			}
			Save();
		}
	}

	/// <summary>
	/// Failures are signalled only by throwing AssertException, which RunRule turns into the Assert
	/// state and its message.
	/// </summary>
	class RuleAssert : IAssert
	{
		public void AreEqual(object expected, object actual)
		{
			// Static object.Equals treats two nulls as equal and compares boxed values by value,
			// so AreEqual(3, 3) passes.
			if (!Equals(expected, actual))
				throw new AssertException("expected: " + expected + " , actual: " + actual);
		}

		public void AreNotEqual(object expected, object actual)
		{
			if (Equals(expected, actual))
				throw new AssertException("expected: " + expected + " , actual: " + actual);
		}

		public void IsTrue(bool value)
		{
			if (!value)
				throw new AssertException();
		}

		public void IsFalse(bool value)
		{
			if (value)
				throw new AssertException();
		}

		public void IsTrue(Func<bool> predicate)
		{
			if (!predicate())
				throw new AssertException();
		}

		public void IsFalse(Func<bool> predicate)
		{
			if (predicate())
				throw new AssertException();
		}
	}
}
