using System.Collections.Generic;
using telnelor.GeometryWpf;

namespace telnelor.GraphWpf.Models
{
    /// <summary>
    /// A box of a graph, kept in the spatial index, with its shape and the edges at its ends.
    /// </summary>
    public interface INode : IHilbertTreeNode
    {
        double Left { get; set; }
        double Top { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        NodeShape NodeShape { get; set; }
        bool IsHighlighted { get; set; }
        /// <summary>
        /// The node's index into per-node arrays while a layout runs.
        /// </summary>
        int GenericMarker { get; set; }
        List<Transition> IncomingEdges { get; }
        List<Transition> OutgoingEdges { get; }
    }
}
