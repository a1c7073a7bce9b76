/*
 * Lays nodes out as trees on a grid. FindRoot picks an unmarked node to start from, preferring one
 * with no incoming but some outgoing edges, then the largest outgoing-minus-incoming degree.
 * Traverse walks depth-first along outgoing edges from that node and sets GenericMarker to 1 on
 * each node it reaches. It places leaves in successive grid columns and each parent at the mean
 * Left of its placed children. Callers must reset every GenericMarker to 0 first, then call
 * FindRoot and Traverse in turn until FindRoot returns null, so nodes left unreached start further
 * trees.
 */
using System.Collections.Generic;

namespace telnelor.GraphWpf.Arrange
{
    static class ArrangementMediator
    {
        public static Node FindRoot(IList<Node> nodes)
        {
            Node returnNode = null;
            int bestRootFactor = 0;

            foreach(Node node in nodes)
            {
                // skip nodes that have already been visited
                if(node.GenericMarker == 1)
                    continue;

                if(returnNode == null)
                {
                    returnNode = node;
                    bestRootFactor = returnNode.OutgoingDegree - returnNode.IncomingDegree;
                }
                else
                {
                    // A source node (no incoming, some outgoing edges) replaces a pick that has
                    // incoming edges, whatever the factors; e.g. a pick with in 1, out 5 loses to
                    // a node with in 0, out 1.
                    if(returnNode.IncomingDegree != 0 && node.IncomingDegree == 0 && node.OutgoingDegree != 0)
                    {
                        returnNode = node;
                        bestRootFactor = returnNode.OutgoingDegree - returnNode.IncomingDegree;
                        continue;
                    }

                    // Once the pick has no incoming edges, no node with incoming edges can
                    // displace it.
                    if(returnNode.IncomingDegree == 0 && node.IncomingDegree != 0)
                        continue;
                        
                    int factor = node.OutgoingDegree - node.IncomingDegree;
                    // Strictly greater, so ties keep the earlier node in list order.
                    if(factor > bestRootFactor)
                    {
                        returnNode = node;
                        bestRootFactor = factor;
                    }
                }
            }

            return returnNode;
        }

        /// <summary>
        /// Returns -1 for a node already marked; otherwise returns the next free column after this
        /// subtree. depth ends as the deepest yIndex reached.
        /// </summary>
        public static int Traverse(Node node, int xIndex, int yIndex, double gridSize1, double gridSize2, ref int depth)
        {
            if(node.GenericMarker != 0)
                return -1;

            depth         = System.Math.Max(depth, yIndex);
            node.GenericMarker  = 1;
            int returnIndex     = xIndex;
            int count       = 0;
            int sumXPositions = 0;
            
            for(int i = 0; i < node.OutgoingDegree; i++)
            {
                Transition at = node.OutgoingEdges[i];
                if(at.Target == at.Source)
                    continue;

                // Each child starts at the column the previous placed child returned, so sibling
                // subtrees do not share columns.
                int position = Traverse(at.Target, xIndex, yIndex + 1, gridSize1, gridSize2, ref depth);
                if(position == -1)
                    continue;

                sumXPositions += (int)at.Target.Left;
                xIndex = position;
                count++;
            }

            if(count != 0)
            {
                // Integer mean of the children's Left values in pixels; e.g. children at 100 and
                // 300 put the parent at 200.
                returnIndex = sumXPositions / count;
            }
            else
            {
                // A leaf turns its column into pixels; e.g. column 3 with gridSize1 50 gives Left
                // 150.
                returnIndex *= (int)gridSize1;
            }

            node.Left = returnIndex;
            node.Top  = gridSize2 * yIndex;

            // A leaf uses up one column; a parent passes on the column after its last child.
            if (count == 0)
            {
                return xIndex + 1;
            }
            else
            {
                return xIndex;
            }
        }
    }
}
