using System;
using System.Collections.Generic;
using System.Windows;

namespace telnelor.GraphWpf.Arrange
{
    /// <summary>
    /// Places the most connected node at the centre and the others evenly spaced on a circle around
    /// it.
    /// </summary>
    class Circular
    {
        internal void Arrange(double gridSize1, double gridSize2, List<Node> nodesToArrange)
        {
            // With two or fewer nodes nothing is moved, and the Count - 1 divisor below stays
            // above 1.
            if (nodesToArrange.Count <= 2)
                return;
            Node mostConnectedNode = nodesToArrange[0];
            int supremIndex = nodesToArrange[0].IncomingDegree + nodesToArrange[0].OutgoingDegree;
            for(int i = 1; i < nodesToArrange.Count; i++)
            {
                if ((nodesToArrange[i].IncomingDegree + nodesToArrange[i].OutgoingDegree) > supremIndex)
                {
                    supremIndex = nodesToArrange[i].IncomingDegree + nodesToArrange[i].OutgoingDegree;
                    mostConnectedNode = nodesToArrange[i];
                }
                    
            }
            // Radius grows as the angle step shrinks; for example gridSize1 100 and 5 nodes give
            // 100 / (1.5 * tan(45°)) = 66. A ring of two is spaced as one of three, since tan(90°)
            // would put every node on the center.
            int radius = (int)((float)gridSize1 / (1.5 * Math.Tan(Math.PI / Math.Max((float)nodesToArrange.Count - 1.0, 3.0))));
            // The fixed 100 offset keeps the circle away from the top-left edge.
            mostConnectedNode.Left = 100 + radius;
            mostConnectedNode.Top = 100 + radius;
            bool encountered = false;
            for (int i = 0; i < nodesToArrange.Count; i++) 
            {
                if(ReferenceEquals(nodesToArrange[i],mostConnectedNode))
                {
                    encountered = true;
                }
                else
                {
                    Point position = new Point(100 + radius, 100 + radius); // create Point struct and initialize
                    // Indices after the centre node shift down by one, so the ring slots run from
                    // 0 to Count - 2 with no gap.
                    float angle = (float)(2 * Math.PI * (encountered ? i - 1 : i) / (nodesToArrange.Count - 1)); // angle of the slot on the circle
                    position.X += (int)(Math.Sin(angle)*radius); // calculate position from the angle
                    // Y is subtracted so slot 0 lies straight above the centre and the slots run
                    // clockwise on screen.
                    position.Y -= (int)(Math.Cos(angle)*radius);
                    nodesToArrange[i].Left = position.X;
                    nodesToArrange[i].Top = position.Y;
                }

            }
           
            
        }
    }
}
