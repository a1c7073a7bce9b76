using System.Collections.ObjectModel;

namespace telnelor.GraphWpf
{
    /// <summary>
    /// Holds the boxes and links of a diagram as observable collections.
    /// </summary>
    public interface IGraph
    {
        ObservableCollection<Node> Nodes { get; }
        ObservableCollection<Transition> Transitions { get; }
    }
}
