/*
 * Lays nodes out as side-by-side trees on a grid by finding roots and traversing from each in
 * turn.
 */
using System.Collections.Generic;

namespace telnelor.GraphWpf.Arrange
{
    class Tree
    {
        internal void Arrange(double gridSize1, double gridSize2, List<Node> nodesToArrange)
        {
            int xIndex = 1;
            int depth = 1;

            // FindRoot and Traverse both skip marked nodes, so every marker must start at 0.
            foreach(Node node in nodesToArrange)
                node.GenericMarker = 0;

            Node rootNode;
            do
            {
                rootNode = ArrangementMediator.FindRoot(nodesToArrange);
                if(rootNode != null)
                    xIndex = ArrangementMediator.Traverse(rootNode, xIndex, 1, gridSize1, gridSize2, ref depth);
            } while (rootNode != null);
        }
    }
}
