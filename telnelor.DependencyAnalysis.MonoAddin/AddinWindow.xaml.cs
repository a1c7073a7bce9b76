/*
 * Code-behind for a WPF window whose content comes from XAML.
 */
using System.Windows;

namespace telnelor.DependencyAnalysis.MonoAddin
{   
    public partial class AddinWindow : Window
    {        
        public AddinWindow()
        {            
            // Loads the XAML-declared content.
            this.InitializeComponent();
        }
    }
}
