/*
 * Computes the routing points of a transition from its source and target nodes according to its
 * routing style. RoutingMediator dispatches on the style. Free-hand styles pick facing sides of
 * the two nodes and place the transition's control points between the two side midpoints.
 * Two-point styles pick sides by comparing the nodes along one axis, then add one or two bend
 * points so that each segment runs parallel to an axis. RoutingConfiguration lets the same
 * two-point code serve both orientations by supplying axis accessors, connector sides and point
 * builders, and the custom and two-point routines clear RoutingPoints first so the list is rebuilt
 * on every call.
 */
using System;
using System.Windows;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Arrangement
{
    /// <summary>
    /// Describes one layout axis: the primary offset and extent, the orthogonal ones, which sides
    /// face along and across the axis, and how to build points from axis coordinates.
    /// </summary>
    internal class RoutingConfiguration
    {
        /// <summary>
        /// The primary axis is X, measured from node centers; Right and Left face along it, Top and
        /// Bottom across it.
        /// </summary>
        internal static RoutingConfiguration Horizontal = new RoutingConfiguration
        {
            GetOffset = x => x.CenterX,
            GetExtent = x => x.Width,
            GetSecondDimensionOffset = x => x.CenterY,
            GetSecondDimensionExtent = x => x.Height,
            ConnectorDefault = ConnectorOrientation.Right,
            ConnectorAlternate = ConnectorOrientation.Left,
            ConnectorSecondDimensionDefault = ConnectorOrientation.Top,
            ConnectorSecondDimensionAlternate = ConnectorOrientation.Bottom,
            CreateIntermediatePoint = (x, y) => new Point(x, y.Y),
            CreateIntermediatePoint2 = (x, y) => new Point(x.X, y),
            CreateIntermediatePoint3 = (x, y) => new Point(x, y)
        };

        /// <summary>
        /// The primary axis is Y. CreateIntermediatePoint3 swaps its arguments, so (50, 10) becomes
        /// Point(10, 50), with the primary coordinate placed in Y.
        /// </summary>
        internal static RoutingConfiguration Vertical = new RoutingConfiguration
        {
            GetOffset = x => x.CenterY,
            GetExtent = x => x.Height,
            GetSecondDimensionOffset = x => x.CenterX,
            GetSecondDimensionExtent = x => x.Width,
            ConnectorDefault = ConnectorOrientation.Bottom,
            ConnectorAlternate = ConnectorOrientation.Top,
            ConnectorSecondDimensionDefault = ConnectorOrientation.Left,
            ConnectorSecondDimensionAlternate = ConnectorOrientation.Right,
            CreateIntermediatePoint = (y, x) => new Point(x.X, y),
            CreateIntermediatePoint2 = (y, x) => new Point(x, y.Y),
            CreateIntermediatePoint3 = (x, y) => new Point(y, x)
        };

        /// <summary>
        /// Offsets return node centers, not the left or top edge.
        /// </summary>
        internal Func<INode, double> GetOffset;
        internal Func<INode, double> GetExtent;
        internal Func<INode, double> GetSecondDimensionOffset;
        internal Func<INode, double> GetSecondDimensionExtent;

        internal Func<double, Point, Point> CreateIntermediatePoint;
        internal Func<Point, double, Point> CreateIntermediatePoint2;
        /// <summary>
        /// Takes the primary-axis coordinate first and the second-dimension coordinate second,
        /// whichever screen axes those are.
        /// </summary>
        internal Func<double, double, Point> CreateIntermediatePoint3;

        /// <summary>
        /// Default is the side facing forward along the primary axis (Right or Bottom); Alternate
        /// is the side facing back.
        /// </summary>
        internal ConnectorOrientation ConnectorDefault;
        internal ConnectorOrientation ConnectorAlternate;
        internal ConnectorOrientation ConnectorSecondDimensionDefault;
        internal ConnectorOrientation ConnectorSecondDimensionAlternate;
    }

    internal static class RoutingMediator
    {
        /// <summary>
        /// Styles not listed in the switch leave the transition's points as they were.
        /// </summary>
        internal static void CalculateRouting(Transition transition)
        {
            switch (transition.RoutingStyle)
            {
                case RoutingStyle.FreeHand:
                case RoutingStyle.FreeHandHorizontal:
                case RoutingStyle.FreeHandVertical:
                    CustomRouting.CalculateRoutingPoints(transition);
                    break;

                case RoutingStyle.TwoPointHorizontal:
                    ThreePointRouting.CalculateRoutingPoints(transition, RoutingConfiguration.Horizontal);
                    break;

                case RoutingStyle.TwoPointVertical:
                    ThreePointRouting.CalculateRoutingPoints(transition, RoutingConfiguration.Vertical);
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
        /// Returns the midpoint of the given side of the node's box; any other orientation value
        /// falls back to the center.
        /// </summary>
        internal static Point OrientationToEndpoint(ConnectorOrientation orientation, INode node)
        {
            switch (orientation)
            {
                case ConnectorOrientation.Left:
                    {
                        return new Point(
                            node.Left,
                            node.Top + (node.Height * 0.5));
                    }

                case ConnectorOrientation.Bottom:
                    {
                        return new Point(
                            node.Left + (node.Width * 0.5),
                            node.Top + node.Height);
                    }

                case ConnectorOrientation.Right:
                    {
                        return new Point(
                            node.Left + node.Width,
                            node.Top + (node.Height * 0.5));
                    }

                case ConnectorOrientation.Top:
                    {
                        return new Point(
                            node.Left + (node.Width * 0.5),
                            node.Top);
                    }
            }

            return new Point(node.CenterX, node.CenterY);
        }
    }

    internal static class CustomRouting
    {
        /// <summary>
        /// Picks facing sides from the direction between the two centers, splitting the circle into
        /// four 90-degree sectors centered on the axes.
        /// </summary>
        private static void CalculateEndpointOrientation(Transition transition)
        {
            var spt = new Point(transition.Source.CenterX, transition.Source.CenterY);
            var tpt = new Point(transition.Target.CenterX, transition.Target.CenterY);

            // Y is negated because screen Y grows downward, so a target straight above gives pi/2
            // and lands in the Top sector.
            double slope = Math.Atan2(-(tpt.Y - spt.Y), tpt.X - spt.X);
            if (slope < 0.0)
            {
                // Normalizes the angle to 0..2pi so that the sector bounds below can be compared
                // directly.
                slope += (2.0 * Math.PI);
            }

            // Bounds are exclusive below and inclusive above. An exact 45-degree direction up and
            // to the right gives pi/4, fails every test and falls to Right/Left.
            if (slope > 0.25 * Math.PI && slope <= 0.75 * Math.PI)
            {
                transition.SourceOrientation = ConnectorOrientation.Top;
                transition.TargetOrientation = ConnectorOrientation.Bottom;
            }
            else if (slope > 0.75 * Math.PI && slope <= 1.25 * Math.PI)
            {
                transition.SourceOrientation = ConnectorOrientation.Left;
                transition.TargetOrientation = ConnectorOrientation.Right;
            }
            else if (slope > 1.25 * Math.PI && slope <= 1.75 * Math.PI)
            {
                transition.SourceOrientation = ConnectorOrientation.Bottom;
                transition.TargetOrientation = ConnectorOrientation.Top;
            }
            else
            {
                transition.SourceOrientation = ConnectorOrientation.Right;
                transition.TargetOrientation = ConnectorOrientation.Left;
            }

            // The source endpoint is added first and the target second; CalculateRoutingPoints
            // relies on that order when it inserts control points at index 1.
            transition.RoutingPoints.Add(
                RoutingMediator.OrientationToEndpoint(transition.SourceOrientation, transition.Source));
            transition.RoutingPoints.Add(
                RoutingMediator.OrientationToEndpoint(transition.TargetOrientation, transition.Target));
        }

        /// <summary>
        /// Chooses sides along one fixed axis only: FreeHandHorizontal compares X, and every other
        /// style reaching here compares Y.
        /// </summary>
        private static void CalculateEndpointOrientationStrict(Transition transition)
        {
            var spt = new Point(transition.Source.CenterX, transition.Source.CenterY);
            var tpt = new Point(transition.Target.CenterX, transition.Target.CenterY);

            if (transition.RoutingStyle == RoutingStyle.FreeHandHorizontal)
            {
                if (spt.X < tpt.X)
                {
                    transition.SourceOrientation = ConnectorOrientation.Right;
                    transition.TargetOrientation = ConnectorOrientation.Left;
                }
                else if (spt.X > tpt.X)
                {
                    transition.SourceOrientation = ConnectorOrientation.Left;
                    transition.TargetOrientation = ConnectorOrientation.Right;
                }
                else
                {
                    // When the centers are level on the axis, both ends use the same side, so the
                    // route leaves and returns on the Right.
                    transition.SourceOrientation = ConnectorOrientation.Right;
                    transition.TargetOrientation = ConnectorOrientation.Right;
                }
            }
            else
            {
                if (spt.Y < tpt.Y)
                {
                    transition.SourceOrientation = ConnectorOrientation.Bottom;
                    transition.TargetOrientation = ConnectorOrientation.Top;
                }
                else if (spt.Y > tpt.Y)
                {
                    transition.SourceOrientation = ConnectorOrientation.Top;
                    transition.TargetOrientation = ConnectorOrientation.Bottom;
                }
                else
                {
                    // The same case vertically: both ends attach at the Bottom.
                    transition.SourceOrientation = ConnectorOrientation.Bottom;
                    transition.TargetOrientation = ConnectorOrientation.Bottom;
                }
            }

            transition.RoutingPoints.Add(
                RoutingMediator.OrientationToEndpoint(transition.SourceOrientation, transition.Source));
            transition.RoutingPoints.Add(
                RoutingMediator.OrientationToEndpoint(transition.TargetOrientation, transition.Target));
        }

        internal static void CalculateRoutingPoints(Transition transition)
        {
            transition.RoutingPoints.Clear();

            // Only plain FreeHand uses the angle-based choice; the horizontal and vertical
            // variants use the strict one.
            if (transition.RoutingStyle == RoutingStyle.FreeHand)
            {
                CalculateEndpointOrientation(transition);
            }
            else
            {
                CalculateEndpointOrientationStrict(transition);
            }

            // Control points go between the two endpoints, giving the source endpoint, then the
            // control points in order, then the target endpoint.
            transition.RoutingPoints.InsertRange(1, transition.ControlPoints);
        }
    }

    internal static class ThreePointRouting
    {
        /// <summary>
        /// Picks each end's side by testing the two nodes' offsets and extents along the primary
        /// axis. When a test passes, that end uses a second-dimension side facing the other node;
        /// otherwise it uses the primary side facing it.
        /// </summary>
        internal static void CalculateEndpointOrientation(Transition transition, RoutingConfiguration configuration)
        {
            var sourceNode = transition.Source;
            var targetNode = transition.Target;

            double targetOffset = configuration.GetOffset(targetNode);
            double sourceOffset = configuration.GetOffset(sourceNode);
            double targetSecondDimensionOffset = configuration.GetSecondDimensionOffset(targetNode);
            double sourceSecondDimensionOffset = configuration.GetSecondDimensionOffset(sourceNode);
            double sourceExtent = configuration.GetExtent(sourceNode);
            double targetExtent = configuration.GetExtent(targetNode);
            double sourceSecondDimensionExtent = configuration.GetSecondDimensionExtent(sourceNode);
            double targetSecondDimensionExtent = configuration.GetSecondDimensionExtent(targetNode);

            // Example, horizontal: source center 100 width 50, target center 300 width 50. Both
            // 300 <= 150 and 300 <= 100 fail, so the else branch gives the source Right, since 325
            // > 125.
            if (targetOffset <= (sourceOffset + sourceExtent)
                && (targetOffset + (targetExtent * 0.5)) >= (sourceOffset + (sourceExtent * 0.5))
                || targetOffset <= sourceOffset
                && (targetOffset + (targetExtent * 0.5)) >= sourceOffset)
            {
                // Alternate (Bottom for horizontal, Right for vertical) is used when the target
                // lies further along the second dimension.
                transition.SourceOrientation = targetSecondDimensionOffset + targetSecondDimensionExtent * 0.5 > sourceSecondDimensionOffset + sourceSecondDimensionExtent * 0.5
                    ? configuration.ConnectorSecondDimensionAlternate
                    : configuration.ConnectorSecondDimensionDefault;
            }
            else
            {
                transition.SourceOrientation = targetOffset + (targetExtent * 0.5) > (sourceOffset + (sourceExtent * 0.5))
                ? configuration.ConnectorDefault
                : configuration.ConnectorAlternate;
            }

            // Mirrors the source test with the roles swapped; in the example above both parts fail
            // and 125 > 325 is false, so the target gets Left.
            if (sourceOffset <= (targetOffset + targetExtent)
                && (sourceOffset + sourceExtent) >= (targetOffset + targetExtent)
                    || (sourceOffset <= targetOffset) && ((sourceOffset + sourceExtent) >= targetOffset))
            {
                transition.TargetOrientation = sourceSecondDimensionOffset + sourceSecondDimensionExtent * 0.5 > targetSecondDimensionOffset + targetSecondDimensionExtent * 0.5
                    ? configuration.ConnectorSecondDimensionAlternate
                    : configuration.ConnectorSecondDimensionDefault;
            }
            else
            {
                transition.TargetOrientation = sourceOffset + (sourceExtent * 0.5) > (targetOffset + (targetExtent * 0.5))
                ? configuration.ConnectorDefault
                : configuration.ConnectorAlternate;
            }

            // Endpoints are added before the bends, which are then inserted at index 1, between
            // them.
            transition.RoutingPoints.Add(RoutingMediator.OrientationToEndpoint(transition.SourceOrientation, transition.Source));
            transition.RoutingPoints.Add(RoutingMediator.OrientationToEndpoint(transition.TargetOrientation, transition.Target));
        }

        /// <summary>
        /// Adds bend points so that each segment runs parallel to an axis. A side midpoint shares
        /// one coordinate with the node center, so bends built from centers line up with the
        /// endpoints.
        /// </summary>
        internal static void CalculateRoutingPoints(Transition transition, RoutingConfiguration configuration)
        {
            transition.RoutingPoints.Clear();

            CalculateEndpointOrientation(transition, configuration);

            INode sourceNode = transition.Source;
            INode targetNode = transition.Target;
            int insertAt = 1;

            // True when the side faces along the primary axis, whether Default or Alternate.
            bool isSourceDefault = (transition.SourceOrientation == configuration.ConnectorAlternate
                || transition.SourceOrientation == configuration.ConnectorDefault);
            bool isTargetDefault = (transition.TargetOrientation == configuration.ConnectorAlternate
                || transition.TargetOrientation == configuration.ConnectorDefault);

            if (isSourceDefault)
            {
                if (isTargetDefault)
                {
                    // Both ends on primary sides: two bends at the midway primary coordinate, one
                    // level with each node. Example, horizontal, centers (100, 50) and (300, 200):
                    // bends at (200, 50) and (200, 200).
                    transition.RoutingPoints.Insert(
                        insertAt++,
                        configuration.CreateIntermediatePoint3(
                            (configuration.GetOffset(targetNode) + configuration.GetOffset(sourceNode)) * 0.5,
                            configuration.GetSecondDimensionOffset(sourceNode)));
                    transition.RoutingPoints.Insert(
                        insertAt,
                        configuration.CreateIntermediatePoint3(
                            (configuration.GetOffset(targetNode) + configuration.GetOffset(sourceNode)) * 0.5,
                            configuration.GetSecondDimensionOffset(targetNode)));
                    return;
                }
            }
            else
            {
                if (!isTargetDefault)
                {
                    // Both ends on second-dimension sides: two bends at the midway second
                    // coordinate, each in line with one node's center.
                    transition.RoutingPoints.Insert(
                        insertAt++,
                        configuration.CreateIntermediatePoint3(
                            configuration.GetOffset(sourceNode),
                            (configuration.GetSecondDimensionOffset(targetNode)
                            + configuration.GetSecondDimensionOffset(sourceNode)) * 0.5));
                    transition.RoutingPoints.Insert(
                        insertAt,
                        configuration.CreateIntermediatePoint3(
                            configuration.GetOffset(targetNode),
                            (configuration.GetSecondDimensionOffset(targetNode)
                            + configuration.GetSecondDimensionOffset(sourceNode)) * 0.5));
                    return;
                }
            }

            // Mixed sides need one corner. When the source leaves along the primary axis, the
            // corner lies at the target's primary offset and the source's second offset.
            if (isSourceDefault && !isTargetDefault)
            {
                transition.RoutingPoints.Insert(
                    insertAt,
                    configuration.CreateIntermediatePoint3(
                        configuration.GetOffset(targetNode),
                        configuration.GetSecondDimensionOffset(sourceNode)));
                return;
            }

            // Remaining case, with the source leaving across the axis and the target entered along
            // it: the corner is at the source's primary offset and the target's second offset.
            transition.RoutingPoints.Insert(
                insertAt,
                configuration.CreateIntermediatePoint3(
                    configuration.GetOffset(sourceNode),
                    configuration.GetSecondDimensionOffset(targetNode)));
        }
    }
}
