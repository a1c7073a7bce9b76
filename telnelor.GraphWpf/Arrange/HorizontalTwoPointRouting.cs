/*
 * Computes an orthogonal route with one or two bends between a transition's endpoints.
 * CalculateRoutingPoints clears RoutingPoints, lets CalculateEndpointOrientation pick both sides
 * from the nodes' Left/Top boxes and append the source and target endpoints, then inserts bends
 * from index 1 so the list reads source endpoint, bends, target endpoint. Sides that face each
 * other get two bends halfway between the node centers; mixed sides get a single corner.
 */
using System.Windows;

namespace telnelor.GraphWpf.Arrange
{
    /// <summary>
    /// A class that implements horizontal two-point routing.
    /// </summary>
    static class HorizontalTwoPointRouting
    {
        /// <summary>
        /// Calculates the endpoint orientation of a given transition.
        /// </summary>
        /// <param name="transition">The transition to calculate.</param>
        private static void CalculateEndpointOrientation(Transition transition)
        {
            Point sourcePoint = new Point(transition.Source.Left, transition.Source.Top);
            Point targetPoint = new Point(transition.Target.Left, transition.Target.Top);

            #region Calculate source orientation.
            // Horizontally overlapping boxes are left through the top or bottom.
            if (targetPoint.X <= sourcePoint.X + transition.Source.Width &&
                targetPoint.X + transition.Target.Width >= sourcePoint.X + transition.Source.Width ||
                targetPoint.X <= sourcePoint.X &&
                targetPoint.X + transition.Target.Width >= sourcePoint.X)
            {
                // The test above matches a target spanning the source's right or left edge; Y
                // grows downward, so a lower target center makes the source leave through Bottom,
                // and equal centers give Top.
                if (targetPoint.Y + transition.Target.Height / 2 > sourcePoint.Y + transition.Source.Height / 2)
                {
                    transition.SourceOrientation = ConnectorOrientation.Bottom;
                }
                else
                {
                    transition.SourceOrientation = ConnectorOrientation.Top;
                }
            }

            else if ((targetPoint.X + transition.Target.Width / 2) > (sourcePoint.X + transition.Source.Width / 2))
            {
                // Without overlap the source leaves toward the target's horizontal center, e.g.
                // source Left 0 Width 100 and target Left 200 Width 100 give Right.
                transition.SourceOrientation = ConnectorOrientation.Right;
            }
            else
            {
                transition.SourceOrientation = ConnectorOrientation.Left;
            }
            #endregion

            #region Calculate target orientation.
            // Mirror of the source test: a source spanning the target's right or left edge makes
            // the target entered vertically, through Bottom if the source's center is lower and
            // Top otherwise.
            if (sourcePoint.X <= targetPoint.X + transition.Target.Width &&
                sourcePoint.X + transition.Source.Width >= targetPoint.X + transition.Target.Width ||
                sourcePoint.X <= targetPoint.X &&
                sourcePoint.X + transition.Source.Width >= targetPoint.X)
            {
                if (sourcePoint.Y + transition.Source.Height / 2 > targetPoint.Y + transition.Target.Height / 2)
                {
                    transition.TargetOrientation = ConnectorOrientation.Bottom;
                }
                else
                {
                    transition.TargetOrientation = ConnectorOrientation.Top;
                }
            }

            else if ((sourcePoint.X + transition.Source.Width / 2) < (targetPoint.X + transition.Target.Width / 2))
            {
                // Without overlap the target is entered from the side facing the source: Left when
                // the source's center is further left, else Right.
                transition.TargetOrientation = ConnectorOrientation.Left;
            }
            else
            {
                transition.TargetOrientation = ConnectorOrientation.Right;
            }
            #endregion

            // OrientationToEndpoint turns each side into a point on its node; these become indices
            // 0 and 1.
            Point p1 = Routing.OrientationToEndpoint(transition.SourceOrientation, transition.Source);
            Point p2 = Routing.OrientationToEndpoint(transition.TargetOrientation, transition.Target);

            transition.RoutingPoints.Add(p1);
            transition.RoutingPoints.Add(p2);
        }

        /// <summary>
        /// Calculates the routing points of a given transition.
        /// </summary>
        /// <param name="transition">The transition to calculate.</param>
        public static void CalculateRoutingPoints(Transition transition)
        {
            transition.RoutingPoints.Clear();
            CalculateEndpointOrientation(transition);

            // Bends use the node centers, so segments between them align with the middle of each
            // node.
            Point sourcePoint = transition.Source.Center;
            Point targetPoint = transition.Target.Center;

            // Inserting from index 1 keeps bends between the source endpoint at index 0 and the
            // target endpoint, which shifts to the end.
            int pos = 1;
            if (Routing.IsHorizontal(transition.SourceOrientation) &&
                Routing.IsHorizontal(transition.TargetOrientation))
            {
                // Left/right facing sides turn at the x halfway between centers, e.g. centers (50,
                // 20) and (300, 200) give bends (175, 20) and (175, 200).
                transition.RoutingPoints.Insert(pos++, new Point((targetPoint.X + sourcePoint.X) / 2, sourcePoint.Y));
                transition.RoutingPoints.Insert(pos++, new Point((targetPoint.X + sourcePoint.X) / 2, targetPoint.Y));
                return;
            }
            else if (Routing.IsVertical(transition.SourceOrientation) &&
                     Routing.IsVertical(transition.TargetOrientation))
            {
                // Top/bottom facing sides turn at the halfway y, e.g. (50, 110) and (300, 110) for
                // the same centers.
                transition.RoutingPoints.Insert(pos++, new Point(sourcePoint.X, (targetPoint.Y + sourcePoint.Y) / 2));
                transition.RoutingPoints.Insert(pos++, new Point(targetPoint.X, (targetPoint.Y + sourcePoint.Y) / 2));
                return;
            }

            if (Routing.IsHorizontal(transition.SourceOrientation) &&
                Routing.IsVertical(transition.TargetOrientation))
            {
                // Horizontal exit into a vertical entry: one corner at the target's x on the
                // source's y, e.g. (300, 20).
                transition.RoutingPoints.Insert(pos++, new Point(targetPoint.X, sourcePoint.Y));
                return;
            }

            // Remaining pairing, vertical exit into a horizontal entry: one corner at the source's
            // x on the target's y, e.g. (50, 200).
            transition.RoutingPoints.Insert(pos++, new Point(sourcePoint.X, targetPoint.Y));
        }
    }
}
