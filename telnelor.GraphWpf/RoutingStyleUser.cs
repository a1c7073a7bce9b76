/*
 * Routes a free-hand transition. The end sides come from the direction between the two node
 * centers, and the user's control points are placed between the two end points.
 */
using System.Windows;
using System.Collections.Generic;

namespace telnelor.GraphWpf
{
    static class RoutingStyleUser
    {
        static void CalculateEndpointOrientation(Transition transition)
        {
            Point pStart = transition.Source.Center;
            Point pEnd = transition.Target.Center;

            // Y is flipped because screen Y grows downward, so the angle runs counter-clockwise
            // from the right, normalised to 0 to 2π. The quarters centered on up, left and down
            // give Top/Bottom, Left/Right and Bottom/Top; the rest gives Right/Left. Example: a
            // target 100 right and 100 up gives exactly π/4, which is not greater than π/4, so it
            // gets Right/Left.
            double angle = System.Math.Atan2(pStart.Y - pEnd.Y, pEnd.X - pStart.X);
            if (angle < 0.0)
                angle += System.Math.PI * 2.0;

            if (angle > System.Math.PI * 0.25 && angle <= System.Math.PI * 0.75)
            {
                transition.SourceOrientation = ConnectorOrientation.Top;
                transition.TargetOrientation = ConnectorOrientation.Bottom;
            }
            else if (angle > System.Math.PI * 0.75 && angle <= System.Math.PI * 1.25)
            {
                transition.SourceOrientation = ConnectorOrientation.Left;
                transition.TargetOrientation = ConnectorOrientation.Right;
            }
            else if (angle > System.Math.PI * 1.25 && angle <= System.Math.PI * 1.75)
            {
                transition.SourceOrientation = ConnectorOrientation.Bottom;
                transition.TargetOrientation = ConnectorOrientation.Top;
            }
            else
            {
                transition.SourceOrientation = ConnectorOrientation.Right;
                transition.TargetOrientation = ConnectorOrientation.Left;
            }

            transition.RoutingPoints.Add(Routing.OrientationToEndpoint(
                transition.SourceOrientation, transition.Source));
            transition.RoutingPoints.Add(Routing.OrientationToEndpoint(
                transition.TargetOrientation, transition.Target));
        }

        internal static void CalculateRoutingPoints(Transition transition)
        {
            transition.RoutingPoints.Clear();
            CalculateEndpointOrientation(transition);
            // Inserting at index 1 keeps the source end point first and the target end point last,
            // with the control points in their own order between them.
            transition.RoutingPoints.InsertRange(1, transition.ControlPoints);
        }
    }
}
