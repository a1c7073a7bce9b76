using System.Windows;
using System.Windows.Controls;
using telnelor.GeometryWpf;

namespace telnelor.MatrixWpf
{
    /// <summary>
    /// Base for display items the viewport filtering manages; other canvas children are left alone.
    /// </summary>
    internal class PresenterBase: Control
    { 
        /// <summary>
        /// the node with which the presenter is being associated
        /// </summary>
        public IHilbertTreeNode HilbertNode { get; set; }
    }
}
