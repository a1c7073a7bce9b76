/*
 * Lays out the nodes as a forest. After clearing each node's __count1, it repeatedly takes a root
 * from FindRoot and passes it to Traverse, until FindRoot returns null.
 */
using System.Collections.Generic;
using System.Windows;

namespace telnelor.GraphWpf.Arrange
{
    internal class TreeArrangement : Arrangement
    {
        #region Arrange

        internal override void Arrange(Sketch graph, double gridSize1, double gridSize2,
            Node root, List<Node> nodesToArrange, List<Node> fixedOrder)
        {
            // The height returned by each Traverse call is passed into the next one, and all trees
            // share maximumPosition by ref.
            int height = 1;
            int maximumPosition = 1;

            for (int i = 0; i < nodesToArrange.Count; i++)
            {
                Node node = nodesToArrange[i];
                node.__count1 = 0;
            }

            do
            {
                root = FindRoot(nodesToArrange);
                if (root != null)
                {
                    height = Traverse(root, height, 1, gridSize1, gridSize2, true, ref maximumPosition);
                }
            } while (root != null);
        }

        #endregion
    }
}
