/*
 * Builds orthogonal routes for a transition along a main axis and a second axis taken from a
 * RoutingConfiguration, so one routine serves both horizontal and vertical layouts. The source
 * always leaves by the configuration's default connector. The target connector depends on whether
 * the target lies past the source plus Margin on the main axis or, failing that, before or after
 * it on the second axis. CalculateRoutingPoints places the two endpoints, then inserts zero to
 * three bends between them, detouring around both nodes when the target lies behind the source.
 */
using System;
using System.Windows;

namespace telnelor.GraphWpf.Arrange
{
    static class BusRouting
    {
        /// <summary>
        /// Gap kept between a node and any bend line routed past it.
        /// </summary>
        const double Margin = 20.0;

        static void CalculateEndpointOrientation(Transition transition, RoutingConfiguration configuration)
        {
            transition.RoutingPoints.Clear();
            Node sourceNode = transition.Source;
            Node targetNode = transition.Target;

            transition.SourceOrientation = configuration.ConnectorDefault;

            // Offsets are node centers, so this is the source center plus its full extent plus
            // Margin; with Horizontal, CenterX 100 and Width 40 give 160.
            double firstDimensionIntermediatePosition = 
                configuration.GetOffset(sourceNode) + configuration.GetExtent(sourceNode) + Margin;
            
            // The target center lies past that line, so the target is entered from the alternate
            // side, which faces back toward the source.
            if(firstDimensionIntermediatePosition < configuration.GetOffset(targetNode))
            {
                transition.TargetOrientation = configuration.ConnectorAlternate;
            }
            else if(configuration.GetSecondDimensionOffset(sourceNode) +
                configuration.GetSecondDimensionExtent(sourceNode)*0.5 >
                configuration.GetSecondDimensionOffset(targetNode) +
                configuration.GetSecondDimensionExtent(targetNode)*0.5)
            {
                // The target sits before the source on the second axis. If the two, padded by
                // Margin, reach each other, it takes the second-axis default connector, otherwise
                // the alternate.
                transition.TargetOrientation =
                    configuration.GetSecondDimensionOffset(targetNode) +
                    configuration.GetSecondDimensionExtent(targetNode) + Margin >
                    configuration.GetSecondDimensionOffset(sourceNode) - Margin ?
                    configuration.ConnectorSecondDimensionDefault : configuration.ConnectorSecondDimensionAlternate;
            }
            else
            {
                // Mirror case, with the target after the source on the second axis.
                transition.TargetOrientation =
                    configuration.GetSecondDimensionOffset(targetNode) - Margin >
                    configuration.GetSecondDimensionOffset(sourceNode) +
                    configuration.GetSecondDimensionExtent(sourceNode) + Margin ?
                    configuration.ConnectorSecondDimensionDefault : configuration.ConnectorSecondDimensionAlternate;
            }

            // After this the list holds exactly the start and end points, which
            // CalculateRoutingPoints reads at indexes 0 and 1.
            transition.RoutingPoints.Add(RoutingMediator.OrientationToEndpoint(transition.SourceOrientation, transition.Source));
            transition.RoutingPoints.Add(RoutingMediator.OrientationToEndpoint(transition.TargetOrientation, transition.Target));
        }

        public static void CalculateRoutingPoints(Transition transition, RoutingConfiguration configuration)
        {
            transition.RoutingPoints.Clear();
            CalculateEndpointOrientation(transition, configuration);

            Node sourceNode = transition.Source;
            Node targetNode = transition.Target;
            // Insert position just after the start point, so bends land between the endpoints in
            // route order.
            int index = 1;

            Point start = transition.RoutingPoints[0];
            Point end = transition.RoutingPoints[1];

            double sourceOffset = configuration.GetOffset(sourceNode);
            double sourceExtent = configuration.GetExtent(sourceNode);
            
            double firstDimensionIntermediate = sourceOffset + sourceExtent + Margin;
            
            double targetSecondDimensionPosition = configuration.GetSecondDimensionOffset(targetNode);
            double sourceSecondDimensionPosition = configuration.GetSecondDimensionOffset(sourceNode);
            double targetSecondDimensionExtent = configuration.GetSecondDimensionExtent(targetNode);
            double sourceSecondDimensionExtent = configuration.GetSecondDimensionExtent(sourceNode);
		
		    /**
             * Falls die Nodes in der gleichen Ebene liegen, wird eine einfache Verbindung erzeugt
             */
		    if(sourceOffset + sourceExtent < configuration.GetOffset(targetNode)
                && (sourceSecondDimensionPosition + sourceSecondDimensionExtent * 0.5 ==
                targetSecondDimensionPosition + targetSecondDimensionExtent * 0.5))
			    return;

            // First bend: on the intermediate main-axis line, level with the start point.
            transition.RoutingPoints.Insert(index++, configuration.CreateIntermediatePoint(firstDimensionIntermediate, start));

            // The target center lies exactly on that line, so the route stays start, one bend,
            // end.
            if (firstDimensionIntermediate == configuration.GetOffset(targetNode))
                return;

		    // The target lies past the line, so a second bend level with the end point gives a Z
		    // shape.
		    if(firstDimensionIntermediate < configuration.GetOffset(targetNode))
		    {
			    transition.RoutingPoints.Insert(index, configuration.CreateIntermediatePoint(firstDimensionIntermediate, end));
			    return;
		    }
		
            // Otherwise the target lies behind the source, and the route runs along a second-axis
            // line kept clear of the nodes.
            double secondDimensionIntermediate;
            if(sourceSecondDimensionPosition +
                sourceSecondDimensionExtent * 0.5 > targetSecondDimensionPosition + targetSecondDimensionExtent * 0.5)
		    {
			    if(targetSecondDimensionPosition + targetSecondDimensionExtent + Margin >
                    sourceSecondDimensionPosition - Margin)
			    {
				    // The padded nodes meet on the second axis, so the line runs Margin before
				    // both; e.g. Horizontal with target CenterY 50, source CenterY 120 and height
				    // 40 gives 50+40+20=110 > 100, so the line is at min(50,120)-20 = 30.
				    secondDimensionIntermediate =  Math.Min(targetSecondDimensionPosition, sourceSecondDimensionPosition )- Margin;
			    }
                else
                {
                    // Enough room, so the line runs Margin before the source only.
                    secondDimensionIntermediate = sourceSecondDimensionPosition - Margin;
                }
                    
		    }
            else
            {
                if(targetSecondDimensionPosition - Margin >
                    sourceSecondDimensionPosition + sourceSecondDimensionExtent + Margin)
                {
                    // The target is well after the source, so the line runs Margin past the
                    // source.
                    secondDimensionIntermediate = sourceSecondDimensionPosition + sourceSecondDimensionExtent + Margin;
                }
                else
                {
                    // The ranges meet, so the line runs Margin past whichever of the two reaches
                    // further.
                    secondDimensionIntermediate =  Math.Max( targetSecondDimensionPosition + targetSecondDimensionExtent,
						sourceSecondDimensionPosition + sourceSecondDimensionExtent ) + Margin;
                }
                    
            }

            // The route becomes start, then (intermediate, start's second), then (intermediate,
            // detour), then (end's main, detour), then end.
            transition.RoutingPoints.Insert(index++, configuration.CreateIntermediatePoint3(firstDimensionIntermediate, secondDimensionIntermediate));
            transition.RoutingPoints.Insert(index, configuration.CreateIntermediatePoint2(end, secondDimensionIntermediate));
        }
    }
}
