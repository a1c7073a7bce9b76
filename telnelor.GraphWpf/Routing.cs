using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace telnelor.GraphWpf
{
    /// <summary>
    /// Routing class for keeping all the routing funtions.
    /// *The routing function CalculateRouting, for determing the routing type and executing it,
    ///  which fills the 'RoutingPoints' list of the Transition class
    /// *Following Functions:
    ///    + OrientationToEndpoint -> returns the position of the node, where a transition goes in/ outs
    ///    + IsHorizontal -> Checks whether a connector orientation is horizontal
    ///    + IsVertical -> Checks whether a connector orientation is vertical
    /// </summary>
    static class Routing 
    {
        /// <summary>
        /// Recomputes RoutingPoints for the transition's style; an unlisted style leaves the points
        /// unchanged.
        /// </summary>
        internal static void CalculateRouting(Transition transition)
        {
            switch(transition.RoutingStyle)
            {
                case RoutingStyle.FreeHand:
                    RoutingStyleUser.CalculateRoutingPoints(transition);
                    break;
                case RoutingStyle.OnePointHorizontal:
                    HorizontalOnePointRouting.CalculateRoutingPoints(transition);
                    break;
                case RoutingStyle.OnePointVertical:
                    VerticalOnePointRouting.CalculateRoutingPoints(transition);
                    break;
                case RoutingStyle.TwoPointHorizontal:
                    HorizontalTwoPointRouting.CalculateRoutingPoints(transition);
                    break;
                case RoutingStyle.TwoPointVertical:
                    VerticalTwoPointRouting.CalculateRoutingPoints(transition);
                    break;
                case RoutingStyle.BusHorizontal:
                    HorizontalBusRouting.CalculateRoutingPoints(transition);
                    break;
                case RoutingStyle.BusVertical:
                    VerticalBusRouting.CalculateRoutingPoints(transition);
                    break;
            }
        }

        /// <summary>
        /// Returns the midpoint of the given node side in canvas coordinates, with Left and Top as
        /// the top-left corner; any other orientation falls back to the center.
        /// </summary>
        internal static Point OrientationToEndpoint(ConnectorOrientation orientation, Node node)
        {
            switch(orientation)
            {
                case ConnectorOrientation.Left:
                    return new Point(node.Left, node.Top + node.Height * .5);
                case ConnectorOrientation.Bottom:
                    return new Point(node.Left + node.Width * .5, node.Top + node.Height);
                case ConnectorOrientation.Right:
                    return new Point(node.Left + node.Width, node.Top + node.Height * .5);
                case ConnectorOrientation.Top:
                    return new Point(node.Left + node.Width * .5, node.Top);
                default:
                    return node.Center;
            }
        }

        internal static bool IsHorizontal(ConnectorOrientation co)
        {
            if (co == ConnectorOrientation.Left || co == ConnectorOrientation.Right)
                return true;
            return false;
        }

        internal static bool IsVertical(ConnectorOrientation co)
        {
            if (co == ConnectorOrientation.Top || co == ConnectorOrientation.Bottom)
                return true;
            return false;
        }
    }
}
