using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

namespace telnelor.GraphWpf.Arrange
{
    /// <summary>
    /// Arranges the nodes in a circular fashion to which all links are spokes.
    /// </summary>
    class CircularArrangement : Arrangement
    {
        internal override void Arrange(Sketch graph, double gridSize1, double gridSize2, Node root, List<Node> nodesToArrange, List<Node> fixedOrder)
        {
            #region Check node count.

            // With two or fewer nodes nothing is moved; this also keeps the ring count below from
            // being zero or one.
            if (nodesToArrange.Count <= 2)
            {
                return;
            }
            #endregion

            #region Pick a center node if none given.

            Node center = nodesToArrange[0];
            if (root == null)
            {
                // Without a given root, the center is the node with most connectors in total; on a
                // tie the earliest node wins.
                int index = nodesToArrange[0].IncomingDegree + nodesToArrange[0].OutgoingDegree;
                for (int i = 1; i < nodesToArrange.Count; i++)
                {
                    if (nodesToArrange[i].IncomingDegree + nodesToArrange[i].OutgoingDegree > index)
                    {
                        index = nodesToArrange[i].IncomingDegree + nodesToArrange[i].OutgoingDegree;
                        center = nodesToArrange[i];
                    }
                }
            }
            else
            {
                center = root;
            }
            #endregion

            #region Calculate circle radius based on the number of nodes.

            // Spacing grows with node count: the ring holds Count - 1 nodes, e.g. 7 nodes and grid
            // 100 give 100 / (1.5 * tan(30°)) ≈ 115. A ring of two is spaced as one of three, since
            // tan(90°) would put every node on the center.
            int radius = (int)(((float)gridSize1) / (1.5 * Math.Tan(Math.PI / Math.Max(nodesToArrange.Count - 1, 3))));
            #endregion

            #region Lay out the nodes in canvas around an imaginary circle given the calculated radius.

            // The offset of 100 keeps the whole ring at least 100 away from the canvas edge.
            center.Left = 100 + radius;
            center.Top = 100 + radius;
            bool breakReached = false;
            for (int i = 0; i < nodesToArrange.Count; i++)
            {
                if (nodesToArrange[i] == center)
                {
                    breakReached = true;
                    continue;
                }

                Point point = new Point(100 + radius, 100 + radius);
                // After the center is skipped, later indices shift down by one so the ring slots
                // stay 0 .. Count - 2 with no gap.
                float angle = (float)(2 * Math.PI * (breakReached ? i - 1 : i) / (nodesToArrange.Count - 1));

                // Angle 0 is straight up and angles go clockwise, since Y is subtracted on a
                // canvas whose Y grows downward.
                point.X += (int)(Math.Sin(angle) * radius);
                point.Y -= (int)(Math.Cos(angle) * radius);

                nodesToArrange[i].Left = point.X;
                nodesToArrange[i].Top = point.Y;
            }
            #endregion
        }
    }
}
