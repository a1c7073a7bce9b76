using System.Windows.Controls;

namespace telnelor.DependencyAnalysis.CommonAddin
{
	/// <summary>
	/// The add-in's window: the projects to analyse, the rules and the dependency matrix of an
	/// AddinModel, its DataContext.
	/// </summary>
	public partial class AddinWindow : UserControl
	{
		public AddinWindow()
		{
			InitializeComponent();
		}
	}
}
