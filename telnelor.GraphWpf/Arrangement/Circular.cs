/*
 * Places nodes on a ring around the node with the most incoming plus outgoing edges. That node
 * sits at 100+distance on both axes, and the rest are spaced at equal angles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Arrangement
{
    class Circular
    {
        internal void Arrange(double gridSize1, double gridSize2, List<Node> nodesToArrange)
        {
            // Lists of two or fewer nodes keep their positions.
            if (nodesToArrange.Count <= 2)
            {
                return;
            }

            var center = nodesToArrange[0];
            var score = nodesToArrange[0].IncomingEdges.Count + nodesToArrange[0].OutgoingEdges.Count;
            for (var i = 1; i < nodesToArrange.Count; i++)
            {
                // The comparison is strict, so on a tie the earliest node stays the centre.
                if (nodesToArrange[i].IncomingEdges.Count + nodesToArrange[i].OutgoingEdges.Count > score)
                {
                    score = nodesToArrange[i].IncomingEdges.Count + nodesToArrange[i].OutgoingEdges.Count;
                    center = nodesToArrange[i];
                }
            }

            // The radius grows as the angular step shrinks: 7 nodes gives 6 on the ring,
            // tan(30°)≈0.577, so gridSize1 60 gives about 69. A ring of two is spaced as one of
            // three, since tan(90°) would put every node on the centre.
            var distance = (int)((float)gridSize1 / (1.5 * Math.Tan(Math.PI / Math.Max(nodesToArrange.Count - 1, 3))));

            center.Left = 100 + distance;
            center.Top = 100 + distance;

            bool passed = false;

            for (var i = 0; i < nodesToArrange.Count; i++)
            {
                if (nodesToArrange[i] == center)
                {
                    passed = true;
                    continue;
                }

                var pos = new Point(100 + distance, 100 + distance);
                // After the centre is passed, indices shift down by one to keep the steps
                // contiguous. With 5 nodes and the centre at index 2, indices 0, 1, 3 and 4 give
                // 0°, 90°, 180° and 270°.
                var angle = (float)(2 * Math.PI * (passed ? i - 1 : i) / (nodesToArrange.Count - 1));

                pos.X += (int)(Math.Sin(angle) * distance);
                // Screen Y grows downward, so angle 0 sits directly above the centre and the ring
                // runs clockwise.
                pos.Y -= (int)(Math.Cos(angle) * distance);

                nodesToArrange[i].Left = pos.X;
                nodesToArrange[i].Top = pos.Y;
            }
        }
    }
}
