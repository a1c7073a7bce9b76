using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

namespace telnelor.GraphWpf.Arrange
{
    /// <summary>
    /// Abstract node arrangement class.
    /// </summary>
    abstract class Arrangement
    {
        /// <summary>
        /// A dictionary that links nodes to their arrangement data.
        /// </summary>
        protected Dictionary<Node, NodeArrangementData> _nodeArrangementData;

        /// <summary>
        /// Arranges the nodes in a given graph.
        /// </summary>
        /// <param name="graph">The graph containing the nodes to arrange.</param>
        /// <param name="gridSize1">The horizontal grid size.</param>
        /// <param name="gridSize2">The vertical grid size.</param>
        /// <param name="root">The root node.</param>
        /// <param name="nodesToArrange">List of nodes to arrange.</param>
        /// <param name="fixedOrder">The fixed order.</param>
        internal abstract void Arrange(Sketch graph, double gridSize1, double gridSize2, Node root, List<Node> nodesToArrange, List<Node> fixedOrder);

        /// <summary>
        /// Finds the root node, i.e. the node with the highest difference between
        /// the outgoing and incoming degrees.
        /// </summary>
        /// <param name="nodes">List of nodes.</param>
        /// <returns>The root node.</returns>
        internal static Node FindRoot(IList<Node> nodes)
        {
            // The returned node is null when the list is empty or every node already has __count1
            // equal to 1.
            Node root = null;
            int maxDiff = 0;
            for (int i = 0; i < nodes.Count; i++)
            {
                // A value of 1 is the mark Traverse leaves on a placed node, so nodes already laid
                // out are never picked again as a root.
                if (nodes[i].__count1 == 1)
                {
                    // in this case the current node has already been serviced.
                    continue;
                }

                if (root == null)
                {
                    root = nodes[i];
                    maxDiff = root.OutgoingDegree - root.IncomingDegree;
                }
                else
                {
                    // A node with no incoming and some outgoing connectors replaces a root that
                    // has incoming ones, even when its degree difference is smaller.
                    if (root.IncomingDegree > 0 && nodes[i].IncomingDegree == 0 && nodes[i].OutgoingDegree > 0)
                    {
                        // if none of the prefixes are nodes without incoming connectors then
                        // we always pick a node that has no incoming connectors over one that has
                        // even when the balance between outgoing/incoming is stronger in the latter
                        // case than in the former.
                        root = nodes[i];
                        maxDiff = root.OutgoingDegree - root.IncomingDegree;
                        continue;
                    }

                    // Once the root has no incoming connectors, only candidates that also have
                    // none are compared, so the root never falls back to one with incoming
                    // connectors.
                    if (root.IncomingDegree > 0 || nodes[i].IncomingDegree == 0)
                    {
                        // compare the outgoing/incoming indices.
                        int diff = nodes[i].OutgoingDegree - nodes[i].IncomingDegree;
                        // Strictly greater, so on a tie the earliest node in the list stays the
                        // root.
                        if (diff > maxDiff)
                        {
                            root = nodes[i];
                            maxDiff = diff;
                        }
                    }
                }
            }
            return root;
        }

        /// <summary>
        /// Traverses a given node.
        /// </summary>
        /// <param name="node">The node to traverse.</param>
        /// <param name="x">The current x data.</param>
        /// <param name="y">The current y data.</param>
        /// <param name="gridSize1">The horizontal grid size.</param>
        /// <param name="gridSize2">The vertical grid size.</param>
        /// <param name="snapToGrid">A flag indicating whether tyo snap the nodes to the grid.</param>
        /// <param name="depth">The depth of the arrangement.</param>
        protected static int Traverse(Node node, int x, int y, double gridSize1, double gridSize2, bool snapToGrid, ref int depth)
        {
            // Any nonzero mark means visited; returning -1 lets the caller skip this child and
            // also stops cycles from recursing forever.
            if (node.__count1 != 0)
            {
                return -1;
            }

            // increase the depth if need be.
            depth = Math.Max(depth, y);
            // The mark is set before the children are visited so a cycle back to this node ends at
            // the check above.
            node.__count1 = 1;

            int xx = x;
            int count = 0;
            int sum = 0;
            for (int i = 0; i < node.OutgoingDegree; i++)
            {
                Transition transition = node.OutgoingEdges[i];
                if (transition.Target == transition.Source)
                {
                    // ignore loop connectors.
                    continue;
                }

                // Each child starts at the column the previous sibling subtree ended on, so
                // sibling subtrees never share a column.
                int xnew = Traverse(transition.Target, x, y + 1, gridSize1, gridSize2, snapToGrid, ref depth);
                if (xnew == -1)
                {
                    // already visited
                    continue;
                }

                // Uses the child's already computed Left in pixels, not its column, so the average
                // below is a pixel position.
                sum += (int)transition.Target.Left;
                x = xnew;
                count++;
            }

            if (count != 0)
            {
                // A parent sits over the mean Left of its newly placed children, e.g. children at
                // 0 and 200 put it at 100.
                xx = (int)(((double)sum) / count);
                if (snapToGrid)
                {
                    // Integer division then multiplication rounds down to a multiple of the grid,
                    // e.g. 130 with grid 100 gives 100.
                    xx /= (int)gridSize1;
                    xx *= (int)gridSize1;
                }
            }
            else
            {
                // A leaf is placed by column times grid width, e.g. column 3 with grid 80 gives
                // 240.
                xx *= (int)gridSize1;
            }
            node.Left = xx;
            node.Top = gridSize2 * y;

            if (count == 0)
            {
                // A leaf uses up one column, so the next sibling starts one further right; a
                // parent passes on the column its last child left.
                return x + 1;
            }
            else
            {
                return x;
            }
        }
    }
}
