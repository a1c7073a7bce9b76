/*
 * Holds one graph node: an arbitrary tag, the nodes it depends on, and two integer slots, with
 * CylceIndex starting at -1.
 */
using System.Collections.Generic;

namespace DependencyAnalysis.Algorithms {
  internal class DependencyNode {
    internal object Tag;
    internal readonly List<DependencyNode> Dependencies = new List<DependencyNode>();
    internal int LowLink;
    internal int CylceIndex = -1;
  }
}
