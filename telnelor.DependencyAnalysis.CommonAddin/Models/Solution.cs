using System;
using System.Collections.Generic;

namespace telnelor.DependencyAnalysis.CommonAddin.Models
{
	/// <summary>
	/// The host's open solution: its managed projects, and a build that calls BuildFinished when
	/// it ends.
	/// </summary>
	public interface ISolution
	{
		Action BuildFinished { get; set; }
		string FileName { get; }
		IList<IProject> Projects { get; }
		void Refresh();
		void Build();
	}

	/// <summary>
	/// A project of the solution with its output assembly, and whether it is to be analysed.
	/// </summary>
	public interface IProject
	{
		string Name { get; set; }
		bool IsSelected { get; set; }
		string OutputFileName { get; }
	}
}
