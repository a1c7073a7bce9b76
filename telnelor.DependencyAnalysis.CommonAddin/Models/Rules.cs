using System;
using System.Runtime.Serialization;
using DependencyAnalysis;
using DependencyAnalysis.DataModel;

namespace telnelor.DependencyAnalysis.CommonAddin.Models
{
	/// <summary>
	/// The outcome of a rule's last run; a rule starts uncompiled.
	/// </summary>
	public enum RunState
	{
		Uncompiled,
		Exception,
		Assert,
		Success
	}

	/// <summary>
	/// A user rule: C# statements run against the model, with the state and results of its last
	/// run and the compiled rule.
	/// </summary>
	public interface IRuleDescriptor
	{
		string Source { get; set; }
		RunState State { get; set; }
		string Results { get; set; }
		ICompiledRule Compiled { get; set; }
	}

	[DataContract]
	public class RuleDescriptor : ViewModelBase, IRuleDescriptor
	{
		private string _source;
		private RunState _state;
		private string _results;

		/// <summary>
		/// Editing the source makes the rule uncompiled, so its next run compiles it anew.
		/// </summary>
		[DataMember(Order = 1)]
		public string Source
		{
			get { return _source; }
			set
			{
				_source = value;
				RaisePropertyChanged("Source");
				State = RunState.Uncompiled;
			}
		}

		[DataMember(Order = 2)]
		public RunState State
		{
			get { return _state; }
			set
			{
				_state = value;
				RaisePropertyChanged("State");
			}
		}

		[DataMember(Order = 3)]
		public string Results
		{
			get { return _results; }
			set
			{
				_results = value;
				RaisePropertyChanged("Results");
			}
		}

		[IgnoreDataMember]
		public ICompiledRule Compiled { get; set; }
	}

	/// <summary>
	/// The class RuleCompiler generates from a rule; Execute runs the rule's statements.
	/// </summary>
	public interface ICompiledRule
	{
		IDependencyModel Model { get; set; }
		IVerifier Verifier { get; set; }
		IAssert Assert { get; set; }
		Metrics Metrics { get; set; }
		void Execute();
	}

	/// <summary>
	/// The assertions a rule can make; a failed one throws AssertException.
	/// </summary>
	public interface IAssert
	{
		void AreEqual(object expected, object actual);
		void AreNotEqual(object expected, object actual);
		void IsTrue(bool value);
		void IsFalse(bool value);
		void IsTrue(Func<bool> predicate);
		void IsFalse(Func<bool> predicate);
	}

	public class AssertException : Exception
	{
		public AssertException() : base("assertion failed")
		{
		}

		public AssertException(string message) : base(message)
		{
		}
	}
}
