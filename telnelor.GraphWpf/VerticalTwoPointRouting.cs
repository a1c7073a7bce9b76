/*
 * Routes a transition with orthogonal bends. Each end leaves sideways when the nodes overlap
 * vertically, and vertically otherwise; the bend points follow from that pair of sides. Two
 * vertical sides get two bends at the middle height, two horizontal sides get two bends at the
 * middle X, and mixed sides get one corner.
 */
using System.Windows;

namespace telnelor.GraphWpf
{
    static class VerticalTwoPointRouting
    {
        internal static void CalculateEndpointOrientation(Transition transition)
        {
            Point start = new Point(transition.Source.Left, transition.Source.Top);
            Point end = new Point(transition.Target.Left, transition.Target.Top);

            //start is output middle
            if ((end.Y <= start.Y + transition.Source.Height && end.Y + transition.Target.Height / 2 >= start.Y + transition.Source.Height / 2)
                || (end.Y <= start.Y && end.Y + transition.Target.Height / 2 >= start.Y))
            {
                // Reached in two cases: the target's top is no lower than the source's bottom and
                // its center is no higher than the source's center, or the target's top is above
                // the source's top and its center is at or below the source's top. The source then
                // exits toward the target's center.
                if (end.X + transition.Target.Width / 2 > start.X + transition.Source.Width / 2)
                    transition.SourceOrientation = ConnectorOrientation.Right;
                else
                    transition.SourceOrientation = ConnectorOrientation.Left;
            }
            //start is input or between
			else if (end.Y + transition.Target.Height / 2 > start.Y + transition.Source.Height / 2)
                transition.SourceOrientation = ConnectorOrientation.Bottom;
            else
                transition.SourceOrientation = ConnectorOrientation.Top;

            //start is input middle or between
            if ((start.Y <= end.Y + transition.Target.Height && start.Y + transition.Source.Height >= end.Y + transition.Target.Height)
                || (start.Y <= end.Y && start.Y + transition.Source.Height >= end.Y))
            {
                // The same test mirrored for the target. When the source overlaps the target
                // vertically, the target is entered from the side facing the source; otherwise
                // from Top or Bottom, by center height.
                if (start.X + transition.Source.Width / 2 > end.X + transition.Target.Width / 2)
                    transition.TargetOrientation = ConnectorOrientation.Right;
                else
                    transition.TargetOrientation = ConnectorOrientation.Left;
            }
            //start is input or between
            else if (start.Y + transition.Source.Height / 2 > end.Y + transition.Target.Height / 2)
                transition.TargetOrientation = ConnectorOrientation.Bottom;
            else
                transition.TargetOrientation = ConnectorOrientation.Top;

            transition.RoutingPoints.Add(Routing.OrientationToEndpoint(
                transition.SourceOrientation, transition.Source));
            transition.RoutingPoints.Add(Routing.OrientationToEndpoint(
                transition.TargetOrientation, transition.Target));
        }

        public static void CalculateRoutingPoints(Transition transition)
        {
            transition.RoutingPoints.Clear();
            CalculateEndpointOrientation(transition);
            Point start = transition.Source.Center;
            Point end = transition.Target.Center;

            int pos = 1;
            // Example with two 100x50 nodes and the source at (0,0). With the target at (300,200)
            // there is no overlap, so the sides are Bottom and Top, the centers are (50,25) and
            // (350,225), and the bends are (50,125) and (350,125). With the target at (300,10) the
            // nodes overlap, giving Right and Left and bends at (200,25) and (200,35).
            if (Routing.IsVertical(transition.SourceOrientation)
                && Routing.IsVertical(transition.TargetOrientation))
            {
                transition.RoutingPoints.Insert(pos++, new Point(start.X, (end.Y + start.Y) / 2));
                transition.RoutingPoints.Insert(pos++, new Point(end.X, (end.Y + start.Y) / 2));
            }
            else if (Routing.IsHorizontal(transition.SourceOrientation)
                && Routing.IsHorizontal(transition.TargetOrientation))
            {
                transition.RoutingPoints.Insert(pos++, new Point((end.X + start.X) / 2, start.Y));
                transition.RoutingPoints.Insert(pos++, new Point((end.X + start.X) / 2, end.Y));
            }
            else if (Routing.IsVertical(transition.SourceOrientation)
                && Routing.IsHorizontal(transition.TargetOrientation))
                transition.RoutingPoints.Insert(pos++, new Point(start.X, end.Y));
            else
                transition.RoutingPoints.Insert(pos++, new Point(end.X, start.Y));
        }
    }
}
