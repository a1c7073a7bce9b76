/*
 * Routes a transition with one bend. CalculateEndpointOrientation picks the sides and adds the two
 * end points, and CalculateRoutingPoints inserts bends between them depending on whether each side
 * is horizontal or vertical.
 */
using System.Windows;

namespace telnelor.GraphWpf
{
    static class VerticalOnePointRouting
    {
        static void CalculateEndpointOrientation(Transition transition)
        {
            Point start = new Point(transition.Source.Left, transition.Source.Top);
            Point end = new Point(transition.Target.Left, transition.Target.Top);

            //start is input middle
            if (end.Y > start.Y + transition.Source.Height)
                transition.SourceOrientation = ConnectorOrientation.Bottom;

            //start is output middle
            if (end.Y + transition.Target.Height < start.Y)
                transition.SourceOrientation = ConnectorOrientation.Top;

            //start is input, output or equal left of input middle
            if (end.X + transition.Target.Width / 2 > start.X + transition.Source.Width / 2)
                transition.SourceOrientation = ConnectorOrientation.Right;
            else
                transition.SourceOrientation = ConnectorOrientation.Left;

            //start is output middle
            if (start.X + transition.Source.Width < end.X)
                transition.TargetOrientation = ConnectorOrientation.Left;

            //start is input middle
            if (start.X > end.X + transition.Target.Width)
                transition.TargetOrientation = ConnectorOrientation.Right;

            //start is input middle, output middle or equal top from output middle
            if (start.Y + transition.Source.Height / 2 < end.Y + transition.Target.Height / 2)
                transition.TargetOrientation = ConnectorOrientation.Top;
            else
                transition.TargetOrientation = ConnectorOrientation.Bottom;


            // The last if/else in each group always assigns. The source side is therefore Right or
            // Left by comparing horizontal centers, and the target side is Top or Bottom by
            // comparing vertical centers.
            transition.RoutingPoints.Add(Routing.OrientationToEndpoint(
                transition.SourceOrientation, transition.Source));
            transition.RoutingPoints.Add(Routing.OrientationToEndpoint(
                transition.TargetOrientation, transition.Target));
        }

        internal static void CalculateRoutingPoints(Transition transition)
        {
            transition.RoutingPoints.Clear();
            CalculateEndpointOrientation(transition);
            Point start = transition.Source.Center;
            Point end = transition.Target.Center;

            int pos = 1;
            // With those sides, the horizontal-source, vertical-target case applies: one bend at
            // (target center X, source center Y). Example: centers (0,0) and (200,150) give source
            // Right, target Top and a bend at (200,0), so the route goes right then down.
            if (Routing.IsVertical(transition.SourceOrientation)
                && Routing.IsHorizontal(transition.TargetOrientation))
                transition.RoutingPoints.Insert(pos++, new Point(start.X, end.Y));
            else if (Routing.IsHorizontal(transition.SourceOrientation)
                && Routing.IsVertical(transition.TargetOrientation))
                transition.RoutingPoints.Insert(pos++, new Point(end.X, start.Y));
            else if (Routing.IsVertical(transition.SourceOrientation)
                && Routing.IsVertical(transition.TargetOrientation))
            {
                // Both sides vertical: two bends on the horizontal line halfway between the
                // centers.
                transition.RoutingPoints.Insert(pos++, new Point(start.X, (end.Y + start.Y) / 2));
                transition.RoutingPoints.Insert(pos++, new Point(end.X, (end.Y + start.Y) / 2));
            }
            else
            {
                // Both sides horizontal: two bends on the vertical line halfway between the
                // centers.
                transition.RoutingPoints.Insert(pos++, new Point((end.X + start.X) / 2, start.Y));
                transition.RoutingPoints.Insert(pos++, new Point((end.X + start.X) / 2, end.Y));
            }
        }
    }
}
