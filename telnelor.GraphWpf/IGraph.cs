using System.Collections.ObjectModel;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf
{
    /// <summary>
    /// Holds the boxes and links of a diagram as observable collections.
    /// </summary>
    public interface IGraph
    {
        ObservableCollection<INode> Nodes { get; }
        ObservableCollection<Transition> Transitions { get; }
        bool IsExpanded { get; }
        /// <summary>
        /// Lays out the graph's nodes and routes its edges.
        /// </summary>
        void Arrange();
    }
}
