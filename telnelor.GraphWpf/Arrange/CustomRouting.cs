/*
 * Routes a freehand transition. It picks the source and target connectors from the direction
 * between the node centers, then places the user's control points between the two endpoints.
 */
using System;
using System.Windows;

namespace telnelor.GraphWpf.Arrange
{
    static class CustomRouting
    {
        static void CalculateEndpointOrientation(Transition transition)
        {
            Point sc = transition.Source.Center;
            Point tc = transition.Target.Center;

            // Y is negated because screen Y grows downward, so the angle runs counterclockwise
            // from the right. Atan2 gives (-π, π], and the loop lifts it into [0, 2π).
            double angle = Math.Atan2(sc.Y - tc.Y, tc.X - sc.X);
            while (angle < 0.0)
                angle += 2.0*Math.PI;

            // The constants are π/4 and π/2, which cut the circle into four quarter sectors. A
            // target straight above gives angle π/2, so the line leaves the source at Top and
            // enters the target at Bottom.
            if(angle > 0.7853981633974483 && angle <= 1.5707963267948966 + 0.7853981633974483)
            {
                transition.SourceOrientation = ConnectorOrientation.Top;
                transition.TargetOrientation = ConnectorOrientation.Bottom;
            }
            else if(angle > 1.5707963267948966 + 0.7853981633974483 && angle <= 1.5707963267948966 + 2*0.7853981633974483)
            {
                transition.SourceOrientation = ConnectorOrientation.Left;
                transition.TargetOrientation = ConnectorOrientation.Right;
            }
            else if(angle > 1.5707963267948966 + 2*0.7853981633974483 && angle <= 1.5707963267948966 + 3*0.7853981633974483)
            {
                transition.SourceOrientation = ConnectorOrientation.Bottom;
                transition.TargetOrientation = ConnectorOrientation.Top;
            }
            else
            {
                transition.SourceOrientation = ConnectorOrientation.Right;
                transition.TargetOrientation = ConnectorOrientation.Left;
            }

            transition.RoutingPoints.Add(RoutingMediator.OrientationToEndpoint(transition.SourceOrientation, transition.Source));
            transition.RoutingPoints.Add(RoutingMediator.OrientationToEndpoint(transition.TargetOrientation, transition.Target));
        }

        internal static void CalculateRoutingPoints(Transition transition)
        {
            transition.RoutingPoints.Clear();
            CalculateEndpointOrientation(transition);
            // Control points go in at index 1, between the two endpoints, in their own order.
            transition.RoutingPoints.InsertRange(1, transition.ControlPoints);
        }
    }
}
