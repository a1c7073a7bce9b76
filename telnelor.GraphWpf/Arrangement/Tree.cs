/*
 * Arranges nodes as trees by repeatedly asking ArrangementMediator for a root and traversing from
 * it, until no root is returned.
 */
using System.Collections.Generic;
using telnelor.GeometryWpf;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Arrangement
{
    internal class Tree
    {
        #region Public methods

        internal void Arrange(double gridSize1, double gridSize2, List<Node> nodesToArrange)
        {
            var complete = 1;
            var levelSum = 1;

            Node root;
            do
            {
                root = ArrangementMediator.FindRoot(nodesToArrange);

                if (root != null)
                {
                    // The value returned here is passed into the next Traverse call.
                    complete = ArrangementMediator.Traverse(
                        root, complete, 1, gridSize1, gridSize2, ref levelSum);
                }
            }
            while (root != null);
        }

        #endregion
    }
}
