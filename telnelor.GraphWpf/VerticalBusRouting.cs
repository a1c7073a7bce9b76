/*
 * Routes a transition as an orthogonal bus. It always leaves from the source's bottom and runs
 * down to a horizontal line busDistance below the source. From there it either drops to the
 * target's top, or, when the target is not below that line, turns along a vertical column beside
 * the nodes and enters the target from a side. CalculateRoutingPoints first lets
 * CalculateEndpointOrientation add the two end points, then inserts the bends between them. Both
 * methods use the same comparisons, so the column is always on the side the target is entered
 * from.
 */
using System;
using System.Windows;

namespace telnelor.GraphWpf
{
    static class VerticalBusRouting
    {
        // distance from top of structure for Busline
        static double busDistance = 20;

        static void CalculateEndpointOrientation(Transition transition)
        {
            transition.RoutingPoints.Clear();
            Point start = new Point(transition.Source.Left, transition.Source.Top);
            Point end = new Point(transition.Target.Left, transition.Target.Top);

            transition.SourceOrientation = ConnectorOrientation.Bottom;

			// The bus line runs busDistance below the source's bottom.
			double y = start.Y + transition.Source.Height + busDistance;
            // A target whose top lies below the bus is entered from the top. Otherwise the side
            // depends on where the target center lies relative to the source center.
            if (y < end.Y)
                transition.TargetOrientation = ConnectorOrientation.Top;
            else if (start.X + transition.Source.Width * 0.5 > end.X + transition.Target.Width * 0.5) // node2 is left of node1
            {
                // If the target's right edge plus the gap reaches past the source's left edge
                // minus the gap, there is no room to pass between the nodes. The route then goes
                // round the outside and enters the target's left side.
                if (end.X + transition.Target.Width + busDistance > start.X - busDistance)
                    transition.TargetOrientation = ConnectorOrientation.Left;
                else
                    transition.TargetOrientation = ConnectorOrientation.Right;
            }
            else
            {
                if (end.X - busDistance > start.X + transition.Source.Width + busDistance)
                    transition.TargetOrientation = ConnectorOrientation.Left;
                else
                    transition.TargetOrientation = ConnectorOrientation.Right;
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
            Point start = new Point(transition.Source.Left, transition.Source.Top);
            Point end = new Point(transition.Target.Left, transition.Target.Top);

            Point first = transition.RoutingPoints[0];
            Point last = transition.RoutingPoints[transition.RoutingPoints.Count - 1];

            int pos = 1;

            double y = start.Y + transition.Source.Height + busDistance;

            // A target directly below the source with aligned centers needs no bends, so only the
            // straight segment between the two end points is kept.
            if (start.Y + transition.Source.Height < end.Y
                && start.X + transition.Source.Width * 0.5 == end.X + transition.Target.Width * 0.5)
                return;

            //goes from middle of originating node
            transition.RoutingPoints.Insert(pos++, new Point(first.X, y));

            if (y == end.Y)
                return; //direct line from first to last

            // When the target lies below the bus, one more bend is placed above the target's top
            // center, and the route then goes straight down.
            if (y < end.Y)
            {
                transition.RoutingPoints.Insert(pos++, new Point(last.X, y));
                return;
            }

            // Example: source Left 200, Width 100; target Left 0, Width 100, placed higher up. The
            // target center (50) is left of the source center (250). 100 + 20 is not past 200 -
            // 20, so the column is at x = 180 and the route enters the target's right side at x =
            // 100.
            double x;
            if (start.X + transition.Source.Width * 0.5 > end.X + transition.Target.Width * 0.5)
            {
                if (end.X + transition.Target.Width + busDistance > start.X - busDistance)
                {
                    x = Math.Min(end.X, start.X) - busDistance;
                }
                else
                {
                    x = start.X - busDistance;
                }
            }
            else
            {
                if (end.X - busDistance > start.X + transition.Source.Width + busDistance)
                {
                    x = start.X + transition.Source.Width + busDistance;
                }
                else
                {
                    x = Math.Max(end.X + transition.Target.Width, start.X + transition.Source.Width) + busDistance;
                }
            }

            transition.RoutingPoints.Insert(pos++, new Point(x, y));

            y = last.Y;

            transition.RoutingPoints.Insert(pos++, new Point(x, y));
        }
    }
}
