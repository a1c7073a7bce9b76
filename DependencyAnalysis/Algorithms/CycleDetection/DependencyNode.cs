/*
 * A graph node for cycle search: Tag holds the payload, and a CylceIndex of -1 marks a node that
 * has not been visited.
 */
namespace DependencyAnalysis.Algorithms.CycleDetection
{
    using System.Collections.Generic;

    internal class DependencyNode
    {
        internal object Tag;
        internal readonly List<DependencyNode> Dependencies = new List<DependencyNode>();
        internal int CylceIndex = -1;
        internal int LowLink;
    }
}
