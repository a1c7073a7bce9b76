/*
 * Routes a transition as an orthogonal line that always leaves the source through its right side.
 * CalculateEndpoints picks the target side from the nodes' Left/Top boxes and stores both
 * endpoints. CalculateRoutingPoints calls it and inserts bends from index 1, so RoutingPoints
 * reads source endpoint, bends, target endpoint. The static d sets every clearance.
 */
using System;
using System.Linq;
using System.Windows;

namespace telnelor.GraphWpf.Arrange
{
    /// <summary>
    /// A class that implements the horizontal bus routing.
    /// </summary>
    static class HorizontalBusRouting
    {
        /// <summary>
        /// The distance used for routng.
        /// </summary>
        private static double d = 20.0;

        /// <summary>
        /// Determines the endpoint orientations and endpoints of a transition.
        /// </summary>
        /// <param name="transition">The transition to calculate.</param>
        internal static void CalculateEndpoints(Transition transition)
        {
            // Starts empty so repeated calls don't pile up points; index 0 becomes the source
            // endpoint and index 1 the target endpoint.
            transition.RoutingPoints.Clear();

            Point sourcePoint = new Point(transition.Source.Left, transition.Source.Top);
            Point targetPoint = new Point(transition.Target.Left, transition.Target.Top);
            Point p1, p2;

            #region Set source to right, target to left.
            transition.SourceOrientation = ConnectorOrientation.Right;
            // The target is entered from the left only when it begins more than d past the
            // source's right edge, e.g. source Left 0 and Width 100 give right 120, so a target at
            // Left 200 gets Left.
            double right = sourcePoint.X + transition.Source.Width + d;
            if (right < targetPoint.X)
            {
                transition.TargetOrientation = ConnectorOrientation.Left;
            }
            #endregion
            #region Set target to top or bottom.
            else if (sourcePoint.Y + transition.Source.Height * 0.5 > targetPoint.Y + transition.Target.Height * 0.5)
            {
                // Y grows downward, so here the target sits higher; a gap under 2d between the
                // target's bottom and the source's top sends the line over both into the target's
                // top, otherwise up into its bottom.
                if (targetPoint.Y + transition.Target.Height + d > sourcePoint.Y - d)
                {
                    transition.TargetOrientation = ConnectorOrientation.Top;
                }
                else
                {
                    transition.TargetOrientation = ConnectorOrientation.Bottom;
                }
            }
            #endregion
            else
            {
                // Target level or lower: more than 2d below the source it is entered from the top,
                // otherwise the line passes below both and turns up into its bottom.
                if (targetPoint.Y - d > sourcePoint.Y + transition.Source.Height + d)
                {
                    transition.TargetOrientation = ConnectorOrientation.Top;
                }
                else
                {
                    transition.TargetOrientation = ConnectorOrientation.Bottom;
                }
            }

            p1 = Routing.OrientationToEndpoint(transition.SourceOrientation, transition.Source);
            p2 = Routing.OrientationToEndpoint(transition.TargetOrientation, transition.Target);

            transition.RoutingPoints.Add(p1);
            transition.RoutingPoints.Add(p2);
        }

        /// <summary>
        /// Calculates the routing points of a transition.
        /// </summary>
        /// <param name="transition">The transition to calculate.</param>
        public static void CalculateRoutingPoints(Transition transition)
        {
            transition.RoutingPoints.Clear();
            CalculateEndpoints(transition);

            Point sourcePoint = new Point(transition.Source.Left, transition.Source.Top);
            Point targetPoint = new Point(transition.Target.Left, transition.Target.Top);

            Point p1 = transition.RoutingPoints[0];
            Point p2 = transition.RoutingPoints[1];

            int pos = 1;
            double right = sourcePoint.X + transition.Source.Width + d;
            if (sourcePoint.X + transition.Source.Width < targetPoint.X &&
                sourcePoint.Y + transition.Source.Height * 0.5 == targetPoint.Y + transition.Target.Height * 0.5)
            {
                return;
            }
            // First bend: a stub d to the right of the source endpoint, at its height.
            transition.RoutingPoints.Insert(pos++, new Point(right, p1.Y));

            // if a horizontal line, return.
            if (right == targetPoint.X)
            {
                return;
            }

            // Target starts past the stub: one vertical run to the target endpoint's height,
            // giving p1, (120, p1.Y), (120, p2.Y), p2 for the example above.
            if (right < targetPoint.X)
            {
                transition.RoutingPoints.Insert(pos++, new Point(right, p2.Y));
                return;
            }

            double up;
            #region Set up to target topmost.
            // The horizontal channel height mirrors the side tests: above both boxes when close
            // and the target is higher, below both when close and it is level or lower, in the gap
            // when they are over 2d apart.
            if (sourcePoint.Y + transition.Source.Height * 0.5 > targetPoint.Y + transition.Target.Height * 0.5)
            {
                if (targetPoint.Y + transition.Target.Height + d > sourcePoint.Y - d)
                {
                    up = Math.Min(targetPoint.Y, sourcePoint.Y) - d;
                }
                else
                {
                    up = sourcePoint.Y - d;
                }
            }
            #endregion
            else
            {
                if (targetPoint.Y - d > sourcePoint.Y + transition.Source.Height + d)
                {
                    up = sourcePoint.Y + transition.Source.Height + d;
                }
                else
                {
                    up = Math.Max(targetPoint.Y + transition.Target.Height, sourcePoint.Y + transition.Source.Height) + d;
                }
            }

            // The line climbs or drops from the stub to the channel, runs to the target endpoint's
            // x, then enters vertically.
            transition.RoutingPoints.Insert(pos++, new Point(right, up));
            right = p2.X;
            transition.RoutingPoints.Insert(pos++, new Point(right, up));
        }
    }
}
