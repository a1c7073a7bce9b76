using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Input;
using AnalysisHost;
using DependencyAnalysis.DataModel;

namespace telnelor.DependencyAnalysis.CommonAddin.Models
{
	/// <summary>
	/// The view model of the add-in window: the solution's projects, building and analysing the
	/// selected ones out of process through AnalysisHost, and the rules run against the result.
	/// </summary>
	public class AddinModel : ViewModelBase
	{
		private readonly ISolution _solution;
		private readonly CommonTestsModel _rules = new CommonTestsModel();
		private SynchronizationContext _context;
		private readonly RelayCommand _refreshCommand;
		private readonly RelayCommand _analyseCommand;
		private IDependencyModel _model;
		private bool _isBusy;
		private string _status;

		public AddinModel(ISolution solution)
		{
			_solution = solution;
			_refreshCommand = new RelayCommand(x => Refresh(), x => !IsBusy);
			_analyseCommand = new RelayCommand(x => Analyse(), x => !IsBusy);
			StartHost = StartAnalysisHost;
			_rules.Load();
			Refresh();
		}

		/// <summary>
		/// The solution's projects; check IsSelected for those to analyse.
		/// </summary>
		public IList<IProject> Projects { get { return _solution.Projects; } }

		public string FileName { get { return _solution.FileName; } }

		/// <summary>
		/// The rules, run against the last analysed model.
		/// </summary>
		public CommonTestsModel Rules { get { return _rules; } }

		/// <summary>
		/// The last analysed model, shown by the matrix.
		/// </summary>
		public IDependencyModel Model
		{
			get { return _model; }
			private set
			{
				_model = value;
				_rules.Model = value;
				RaisePropertyChanged("Model");
			}
		}

		public bool IsBusy
		{
			get { return _isBusy; }
			private set
			{
				_isBusy = value;
				RaisePropertyChanged("IsBusy");
				_refreshCommand.RaiseCanExecuteChanged();
				_analyseCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// What is going on, or what went wrong.
		/// </summary>
		public string Status
		{
			get { return _status; }
			private set
			{
				_status = value;
				RaisePropertyChanged("Status");
			}
		}

		public ICommand RefreshCommand { get { return _refreshCommand; } }

		public ICommand AnalyseCommand { get { return _analyseCommand; } }

		/// <summary>
		/// Starts the host for the pipe name and tells whether it has exited since.
		/// </summary>
		internal Func<string, Func<bool>> StartHost { get; set; }

		public void Refresh()
		{
			try
			{
				_solution.Refresh();
			}
			catch (Exception ex)
			{
				Status = ex.Message;
			}
			RaisePropertyChanged("Projects");
			RaisePropertyChanged("FileName");
		}

		/// <summary>
		/// Builds the solution; the analysis goes on when the build has finished.
		/// </summary>
		public void Analyse()
		{
			// Results come back on other threads and are handed to the thread that started the
			// analysis, the window's, whose context is there once the window runs.
			_context = SynchronizationContext.Current;
			IsBusy = true;
			Status = "Building";
			_solution.BuildFinished = OnBuildFinished;
			ThreadPool.QueueUserWorkItem(x =>
			{
				try
				{
					_solution.Build();
				}
				catch (Exception ex)
				{
					Finish(null, ex.Message);
				}
			});
		}

		private void OnBuildFinished()
		{
			var modules = (Projects ?? new List<IProject>())
				.Where(x => x.IsSelected)
				.Select(x => x.OutputFileName)
				.Where(x => !string.IsNullOrEmpty(x) && File.Exists(x))
				.ToList();
			if (modules.Count == 0)
			{
				Finish(null, "No output of a selected project was found.");
				return;
			}
			InvokeOnUi(() => Status = "Analysing");
			ThreadPool.QueueUserWorkItem(x =>
			{
				try
				{
					var model = AnalyseOutOfProcess(modules);
					Finish(model, model == null ? "The analysis failed." : null);
				}
				catch (Exception ex)
				{
					Finish(null, ex.Message);
				}
			});
		}

		private void Finish(IDependencyModel model, string status)
		{
			InvokeOnUi(() =>
			{
				if (model != null)
					Model = model;
				Status = status;
				IsBusy = false;
			});
		}

		private void InvokeOnUi(Action action)
		{
			if (_context == null)
				action();
			else
				_context.Post(x => action(), null);
		}

		/// <summary>
		/// The pipe's server side of the host's protocol: the marker, one module path per line and
		/// the marker; the host answers with the marker and the AnalysisResult as XML.
		/// </summary>
		private IDependencyModel AnalyseOutOfProcess(IEnumerable<string> modules)
		{
			var pipeName = "DependencyAnalysis." + Guid.NewGuid().ToString("N");
			using (var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1))
			{
				var hostExited = StartHost(pipeName);
				var connecting = server.WaitForConnectionAsync();
				while (!connecting.Wait(100))
				{
					if (hostExited())
						throw new InvalidOperationException("The analysis host ended before it connected.");
				}

				// The writer is flushed, not closed, as closing it would close the pipe.
				var writer = new StreamWriter(server);
				writer.WriteLine(App.Synchronization);
				foreach (var module in modules)
					writer.WriteLine(module);
				writer.WriteLine(App.Synchronization);
				writer.Flush();

				var reader = new StreamReader(server, new UTF8Encoding(false));
				string line;
				while ((line = reader.ReadLine()) != null && !line.StartsWith(App.Synchronization))
				{
				}
				if (line == null)
					throw new InvalidOperationException("The analysis host ended without a result.");

				// The reader has buffered the start of the XML, so the rest is read from it too.
				var xml = Encoding.UTF8.GetBytes(reader.ReadToEnd());
				var result = (AnalysisResult)new DataContractSerializer(typeof(AnalysisResult)).ReadObject(new MemoryStream(xml));
				var model = result.DependencyModel;
				if (model != null)
					model.InstructionCache.Deserialize();
				return model;
			}
		}

		/// <summary>
		/// AnalysisHost.exe lies beside the add-in's assemblies.
		/// </summary>
		private static Func<bool> StartAnalysisHost(string pipeName)
		{
			var path = Path.Combine(Path.GetDirectoryName(typeof(AddinModel).Assembly.Location), "AnalysisHost.exe");
			var host = Process.Start(new ProcessStartInfo(path, pipeName) { UseShellExecute = false, CreateNoWindow = true });
			return () => host.HasExited;
		}
	}
}
