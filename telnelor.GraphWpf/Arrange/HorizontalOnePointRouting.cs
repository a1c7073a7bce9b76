/*
 * Computes a one-bend orthogonal route for a transition. CalculateEndpointOrientation chooses both
 * sides from the nodes' Left/Top boxes and appends the endpoints to RoutingPoints without clearing
 * it, so CalculateRoutingPoints clears first and then calls it. The bends are built from node
 * centers and returned as a separate list that is never added to RoutingPoints.
 */
using System.Collections.Generic;
using System.Windows;

namespace telnelor.GraphWpf.Arrange
{
    /// <summary>
    /// A class that holds methods defining horizontal one point routing.
    /// </summary>
    static class HorizontalOnePointRouting
    {
        /// <summary>
        /// Determines the orientation of the transition endpoints.
        /// </summary>
        /// <param name="transition">The transition to calculate.</param>
        internal static void CalculateEndpointOrientation(Transition transition)
        {
            Point sourcePoint = new Point(transition.Source.Left, transition.Source.Top);
            Point targetPoint = new Point(transition.Target.Left, transition.Target.Top);

            #region Calculate source orientation.
            if (targetPoint.X > sourcePoint.X + transition.Source.Width)
            {
                transition.SourceOrientation = ConnectorOrientation.Right;
            }
            if (targetPoint.X + transition.Target.Width < sourcePoint.X)
            {
                transition.SourceOrientation = ConnectorOrientation.Left;
            }
            // Y grows downward, so a larger center Y means the target sits lower and the source
            // side becomes Bottom; equal centers give Top.
            if (targetPoint.Y + transition.Target.Height / 2 > sourcePoint.Y + transition.Source.Height / 2)
            {
                transition.SourceOrientation = ConnectorOrientation.Bottom;
            }
            else
            {
                transition.SourceOrientation = ConnectorOrientation.Top;
            }
            #endregion

            #region Calculate target orientation.
            if (sourcePoint.Y + transition.Source.Height < targetPoint.Y)
            {
                transition.TargetOrientation = ConnectorOrientation.Top;
            }
            if (sourcePoint.Y > targetPoint.Y + transition.Target.Height)
            {
                transition.TargetOrientation = ConnectorOrientation.Bottom;
            }
            // Compares horizontal centers: a source centered left of the target gives the target
            // side Left, otherwise Right, including when the centers are equal.
            if (sourcePoint.X + transition.Source.Width / 2 < targetPoint.X + transition.Target.Width / 2)
            {
                transition.TargetOrientation = ConnectorOrientation.Left;
            }
            else
            {
                transition.TargetOrientation = ConnectorOrientation.Right;
            }
            #endregion

            #region Calculate endpoint coordinates.
            // OrientationToEndpoint turns each chosen side into a point on that node; index 0 is
            // the source endpoint, index 1 the target endpoint.
            Point p1 = Routing.OrientationToEndpoint(transition.SourceOrientation, transition.Source);
            Point p2 = Routing.OrientationToEndpoint(transition.TargetOrientation, transition.Target);
            #endregion

            transition.RoutingPoints.Add(p1);
            transition.RoutingPoints.Add(p2);
        }

        /// <summary>
        /// Calculates the routing points of the transition endpoints.
        /// </summary>
        /// <param name="transition">The transition to calculate.</param>
        internal static List<Point> CalculateRoutingPoints(Transition transition)
        {
            transition.RoutingPoints.Clear();
            CalculateEndpointOrientation(transition);

            // Bends are computed from the centers rather than the endpoints, so they line up with
            // the middle of each node.
            Point sourcePoint = transition.Source.Center;
            Point targetPoint = transition.Target.Center;

            List<Point> list = new List<Point>();
            #region Angular courses when source and target nodes are non-overlapping.
            // A horizontal exit with a vertical entry needs one corner at the target's x and the
            // source's y; the reverse pairing uses the source's x and the target's y, e.g. centers
            // (50, 20) and (300, 200) give (300, 20) or (50, 200).
            if (Routing.IsHorizontal(transition.SourceOrientation) &&
                Routing.IsVertical(transition.TargetOrientation))
            {
                list.Add(new Point(targetPoint.X, sourcePoint.Y));
            }
            else if (Routing.IsVertical(transition.SourceOrientation) &&
                     Routing.IsHorizontal(transition.TargetOrientation))
            {
                list.Add(new Point(sourcePoint.X, targetPoint.Y));
            }
            #endregion

            #region Straight courses when both source and target orientations are of the same type.
            else if (Routing.IsHorizontal(transition.SourceOrientation) &&
                Routing.IsHorizontal(transition.TargetOrientation))
            {
                // Both sides horizontal: two corners on the vertical line halfway between the
                // centers, e.g. x = 175 for the centers above.
                list.Add(new Point((targetPoint.X + sourcePoint.X) / 2, sourcePoint.Y));
                list.Add(new Point((targetPoint.X + sourcePoint.X) / 2, targetPoint.Y));
            }
            else
            {
                // Remaining case, both sides vertical: two corners on the horizontal line halfway
                // between the centers' y values, e.g. y = 110.
                list.Add(new Point(sourcePoint.X, (targetPoint.Y + sourcePoint.Y) / 2));
                list.Add(new Point(targetPoint.X, (targetPoint.Y + sourcePoint.Y) / 2));
            }
            #endregion

            // The caller receives only the bends; RoutingPoints still holds just the two
            // endpoints.
            return list;
        }
    }
}
