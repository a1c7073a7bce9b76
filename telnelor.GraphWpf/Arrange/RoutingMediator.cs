/*
 * Sends a transition to its routing algorithm according to its RoutingStyle, pairing the bus and
 * two-point styles with the Horizontal or Vertical configuration. It also turns a connector
 * orientation into the point on a node's border where a line attaches.
 */
using System.Windows;

namespace telnelor.GraphWpf.Arrange
{
    static class RoutingMediator
    {
        internal static void CalculateRouting(Transition transition)
        {
            // A style not listed here leaves RoutingPoints untouched.
            switch (transition.RoutingStyle)
            {
                case RoutingStyle.FreeHand:
                    CustomRouting.CalculateRoutingPoints(transition);
                    break;
                case RoutingStyle.TwoPointHorizontal:
                    TwoPointRouting.CalculateRoutingPoints(transition, RoutingConfiguration.Horizontal);
                    break;
                case RoutingStyle.TwoPointVertical:
                    TwoPointRouting.CalculateRoutingPoints(transition, RoutingConfiguration.Vertical);
                    break;
                case RoutingStyle.BusHorizontal:
                    BusRouting.CalculateRoutingPoints(transition, RoutingConfiguration.Horizontal);
                    break;
                case RoutingStyle.BusVertical:
                    BusRouting.CalculateRoutingPoints(transition, RoutingConfiguration.Vertical);
                    break;
            }
        }

        /// <summary>
        /// Gives the midpoint of the named side; e.g. Left 10, Top 20, Width 40, Height 30 with
        /// Right gives (50, 35). Any other orientation value falls back to the node's center.
        /// </summary>
        internal static Point OrientationToEndpoint(ConnectorOrientation orientation, Node node)
        {
            switch (orientation)
            {
                case ConnectorOrientation.Left:
                    return new Point(node.Left, node.Top + node.Height*0.5);
                case ConnectorOrientation.Bottom:
                    return new Point(node.Left + node.Width*0.5, node.Top + node.Height);
                case ConnectorOrientation.Right:
                    return new Point(node.Left + node.Width, node.Top + node.Height*0.5);
                case ConnectorOrientation.Top:
                    return new Point(node.Left + node.Width*0.5, node.Top);
            }

            return node.Center;
        }
    }
}
