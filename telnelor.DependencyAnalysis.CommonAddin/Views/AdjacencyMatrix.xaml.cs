using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DependencyAnalysis.DataModel;
using telnelor.MatrixWpf;
using telnelor.MatrixWpf.Models;

namespace telnelor.DependencyAnalysis.CommonAddin.Views
{
	/// <summary>
	/// Interaction logic for AdjacencyMatrix.xaml
	/// </summary>
	public partial class AdjacencyMatrix : UserControl
	{
		/// <summary>
		/// Ctor
		/// </summary>
		public AdjacencyMatrix()
		{
			// This must run first, because it creates the named Matrix element.
			InitializeComponent();
			DataContextChanged += (sender, e) => Show(e.NewValue as IDependencyModel);
		}

		/// <summary>
		/// One row and column per submodule of the project; each cell counts the dependencies of
		/// the row's submodule on the column's.
		/// </summary>
		private void Show(IDependencyModel model)
		{
			Matrix.Elements.Clear();
			Matrix.Cells.Clear();
			if (model != null)
			{
				var submodules = model.DependenciesPerSubmodule.Keys.Cast<SubmoduleDescriptor>()
					.Where(x => x.Module.IsPartOfProject).OrderBy(x => x.FullName).ToList();
				foreach (var submodule in submodules)
					Matrix.Elements.Add(new Element { Name = submodule.FullName });
				for (var row = 0; row < submodules.Count; row++)
				{
					for (var column = 0; column < submodules.Count; column++)
					{
						var count = model.DependenciesPerSubmoduleOut[submodules[row]]
							.Count(x => Equals(x.Target.ImplementingType.Submodule, submodules[column]));
						Matrix.Cells.Add(new Cell
						{
							Row = row,
							Column = column,
							Text = count > 0 ? count.ToString() : string.Empty,
							Background = count > 0 ? Brushes.LightSalmon : Brushes.White
						});
					}
				}
			}
			Matrix.Refresh();
		}
	}
}
