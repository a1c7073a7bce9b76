using System.Windows.Controls;
using telnelor.MatrixWpf;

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
			Matrix.Tag = "bob";
		}
	}
}
