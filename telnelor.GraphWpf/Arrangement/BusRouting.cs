using System;
using System.Windows;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Arrangement
{
    /// <summary>
    /// Routes a connector with right-angle bends. RoutingConfiguration supplies the axis accessors,
    /// so the same code serves either orientation.
    /// </summary>
    internal static class BusRouting
    {
        /// <summary>
        /// Clearance kept between a connector and a node's box.
        /// </summary>
        const double Margin = 20;

        /// <summary>
        /// Calculates the endpoint orientation of the connector. 
        /// </summary>
        /// <param name="transition">The connector whose orientation is to be calculated.</param>
        /// <param name="configuration">The node offsets and configuration.</param>
        static void CalculateEndpointOrientation(Transition transition, RoutingConfiguration configuration)
        {
            transition.RoutingPoints.Clear();
            var source = transition.Source;
            var target = transition.Target;
            transition.SourceOrientation = configuration.ConnectorDefault;
            
            var margin = configuration.GetOffset.Invoke(source) + configuration.GetExtent.Invoke(source) + Margin;        

            // Orientation is towards the left if the target is entirely to the right of the extents of the source.
            if (margin < configuration.GetOffset.Invoke(target))
            {
                transition.TargetOrientation = configuration.ConnectorAlternate;
            }
            // If there is sufficient space between the target and the source, orientation is based on second dimension.
            else if (configuration.GetSecondDimensionOffset.Invoke(source) + configuration.GetSecondDimensionExtent.Invoke(source) * 0.5 > configuration.GetSecondDimensionOffset.Invoke(target) + configuration.GetSecondDimensionExtent.Invoke(target) * 0.5)
            {
                transition.TargetOrientation =
                    configuration.GetSecondDimensionOffset.Invoke(target) + configuration.GetSecondDimensionExtent.Invoke(target) + Margin > configuration.GetSecondDimensionOffset.Invoke(source) - Margin
                    ? configuration.ConnectorSecondDimensionDefault
                    : configuration.ConnectorSecondDimensionAlternate;
            }
            else
            {
                transition.TargetOrientation = configuration.GetSecondDimensionOffset.Invoke(target) - Margin > configuration.GetSecondDimensionOffset.Invoke(source) + configuration.GetSecondDimensionExtent.Invoke(source) + Margin
                    ? configuration.ConnectorSecondDimensionDefault
                    : configuration.ConnectorSecondDimensionAlternate;
            }

            transition.RoutingPoints.Add(RoutingMediator.OrientationToEndpoint(transition.SourceOrientation, transition.Source));
            transition.RoutingPoints.Add(RoutingMediator.OrientationToEndpoint(transition.TargetOrientation, transition.Target));
        }

        /// <summary>
        /// Calculates the intermediate routing points of the connector.
        /// </summary>
        /// <param name="transition">The connector whose intermediate routing points are to be calculated.</param>
        /// <param name="configuration">The node offsets and configuration.</param>
        public static void CalculateRoutingPoints(Transition transition, RoutingConfiguration configuration)
        {
            transition.RoutingPoints.Clear();
            // Leaves exactly two points: source endpoint at index 0 and target endpoint at index
            // 1. Bend points are inserted between them.
            CalculateEndpointOrientation(transition, configuration);

            var source = transition.Source;
            var target = transition.Target;

            var sourceEndpoint = transition.RoutingPoints[0];
            var targetEndpoint = transition.RoutingPoints[1];

            var routingPointIndex = 1;

            // Calculate offsets in both dimensions for relevant nodes.
            var sourceOffset = configuration.GetOffset.Invoke(source);
            var sourceExtent = configuration.GetExtent.Invoke(source);
            // x1 is the first-dimension position just past the source's far edge plus the margin.
            // x2, y1, y2 and y3 are second-dimension offsets and extents despite their names.
            var x1 = sourceOffset + sourceExtent + Margin;
            var x2 = configuration.GetSecondDimensionOffset.Invoke(target);
            var y1 = configuration.GetSecondDimensionOffset.Invoke(source);
            var y2 = configuration.GetSecondDimensionExtent.Invoke(target);
            var y3 = configuration.GetSecondDimensionExtent.Invoke(source);

            // Check if the intermediate routing point is required.
            if (sourceOffset + sourceExtent < configuration.GetOffset.Invoke(target) && Equals(y1 + y3 * 0.5, x2 + y2 * 0.5))
                return;

            // Intermediate routing point is added between source endpoint and target endpoint on the first dimension.
            transition.RoutingPoints.Insert(routingPointIndex, configuration.CreateIntermediatePoint(x1, sourceEndpoint));
            routingPointIndex += 1;

            // Return if the routing point coincides with the target's routing point.
            if (Equals(x1, configuration.GetOffset.Invoke(target)))
                return;

            // Target is beyond the bend column, so one more bend at x1 level with the target
            // endpoint completes an L-shaped or stepped route.
            if (x1 < configuration.GetOffset.Invoke(target))
            {
                transition.RoutingPoints.Insert(routingPointIndex, configuration.CreateIntermediatePoint(x1, targetEndpoint));
            }
            else
            {
                // Approach from the left if source is above target, else approach from the right.
                // Closer to the target in terms of second dimension takes precedence if there is space. 
                var firstDimOffset = y1 + y3 * 0.5 > x2 + y2 * 0.5
                    ? (x2 + y2 + Margin > y1 - Margin ? Math.Min(x2, y1) - Margin : y1 - Margin)
                    : (x2 - Margin > y1 + y3 + Margin ? y1 + y3 + Margin : Math.Max(x2 + y2, y1 + y3) + Margin);

                // New intermediate point to the right and above/below, depending on the case.
                transition.RoutingPoints.Insert(routingPointIndex, configuration.CreateIntermediatePoint3(x1, firstDimOffset));
                routingPointIndex += 1;
                transition.RoutingPoints.Insert(routingPointIndex, configuration.CreateIntermediatePoint2(targetEndpoint, firstDimOffset));
            }
        }
    }
}
