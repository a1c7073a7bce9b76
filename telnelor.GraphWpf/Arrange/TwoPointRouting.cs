/*
 * Builds orthogonal routes with one or two bends, using the axes of a RoutingConfiguration.
 * CalculateEndpointOrientation gives each end a main-axis connector when the nodes are apart on
 * the main axis and a second-axis connector when they overlap there. CalculateRoutingPoints then
 * bends by connector kind: two bends on a midline when both ends share a kind, and one corner when
 * they differ.
 */
using System.Windows;

namespace telnelor.GraphWpf.Arrange
{
    static class TwoPointRouting
    {
        internal static void CalculateEndpointOrientation(Transition transition, RoutingConfiguration configuration)
        {
            Node sourceNode = transition.Source;
            Node targetNode = transition.Target;

            double targetOffset = configuration.GetOffset(targetNode);
            double sourceOffset = configuration.GetOffset(sourceNode);
            double targetSecondDimensionOffset = configuration.GetSecondDimensionOffset(targetNode);
            double sourceSecondDimensionOffset = configuration.GetSecondDimensionOffset(sourceNode);
            double sourceExtent = configuration.GetExtent(sourceNode);
            double targetExtent = configuration.GetExtent(targetNode);
            double sourceSecondDimensionExtent = configuration.GetSecondDimensionExtent(sourceNode);
            double targetSecondDimensionExtent = configuration.GetSecondDimensionExtent(targetNode);

            // undercut horizontal
            if ((targetOffset <=  sourceOffset + sourceExtent && targetOffset + targetExtent/2 >= sourceOffset + sourceExtent/2)
                || 
                (targetOffset <= sourceOffset && targetOffset + targetExtent/2 >= sourceOffset))
            {
                // The nodes overlap on the main axis, so the source leaves by the second-axis side
                // facing the target. In Horizontal, target CenterY 200 against source 100 with
                // equal heights gives Bottom.
                transition.SourceOrientation = targetSecondDimensionOffset +
                                               targetSecondDimensionExtent/2 >
                                               sourceSecondDimensionOffset +
                                               sourceSecondDimensionExtent/2
                    ? configuration.ConnectorSecondDimensionAlternate
                    : configuration.ConnectorSecondDimensionDefault;
            }
            else
            {
                // Apart on the main axis, so the source leaves by the main-axis side facing the
                // target, e.g. Right when the target lies further right.
                transition.SourceOrientation = targetOffset + targetExtent / 2 > sourceOffset + sourceExtent / 2
                    ? configuration.ConnectorDefault
                    : configuration.ConnectorAlternate;
            }

            // undercut vertical
            if((sourceOffset <= targetOffset + targetExtent && sourceOffset + sourceExtent >=  targetOffset + targetExtent) ||
                (sourceOffset <= targetOffset && sourceOffset + sourceExtent >= targetOffset))
            {
                // The same test from the target's side, with the ranges swapped, picks the
                // second-axis side facing the source.
                transition.TargetOrientation =
                    sourceSecondDimensionOffset + sourceSecondDimensionExtent/2 >
                    targetSecondDimensionOffset + targetSecondDimensionExtent/2
                        ? configuration.ConnectorSecondDimensionAlternate
                        : configuration.ConnectorSecondDimensionDefault;
            }
            else
            {
                // Otherwise the target takes the main-axis side facing back toward the source.
                transition.TargetOrientation = sourceOffset + sourceExtent/2 > targetOffset + targetExtent/2
                    ? configuration.ConnectorDefault
                    : configuration.ConnectorAlternate;
            }
            

            // Leaves the start and end at indexes 0 and 1 for CalculateRoutingPoints to insert
            // between.
            transition.RoutingPoints.Add(RoutingMediator.OrientationToEndpoint(transition.SourceOrientation, transition.Source));
            transition.RoutingPoints.Add(RoutingMediator.OrientationToEndpoint(transition.TargetOrientation, transition.Target));
        }

        internal static void CalculateRoutingPoints(Transition transition, RoutingConfiguration configuration)
        {
            transition.RoutingPoints.Clear();
            CalculateEndpointOrientation(transition, configuration);

            Node sourceNode = transition.Source;
            Node targetNode = transition.Target;

            int index = 1;

            // True when the connector is one of the main-axis pair, not a second-axis side.
            bool sourceInBetween = transition.SourceOrientation == configuration.ConnectorAlternate ||
                transition.SourceOrientation == configuration.ConnectorDefault;
            bool targetInBetween = transition.TargetOrientation == configuration.ConnectorAlternate ||
                transition.TargetOrientation == configuration.ConnectorDefault;
            if(sourceInBetween && targetInBetween)
            {
                // Both ends use main-axis sides, so both bends sit on the line halfway between the
                // centers; e.g. Horizontal centers at X 100 and 300 put the bends at X 200.
                transition.RoutingPoints.Insert(index++,
                    configuration.CreateIntermediatePoint3((configuration.GetOffset(targetNode) + configuration.GetOffset(sourceNode)) / 2.0,
                        configuration.GetSecondDimensionOffset(sourceNode)));
                transition.RoutingPoints.Insert(index,
                    configuration.CreateIntermediatePoint3((configuration.GetOffset(targetNode) + configuration.GetOffset(sourceNode))/2.0,
                        configuration.GetSecondDimensionOffset(targetNode)));
                return;
            }

            if(!sourceInBetween && !targetInBetween)
            {
                // Both ends use second-axis sides, so both bends sit halfway between the centers
                // on the second axis, each under its own node's center.
                transition.RoutingPoints.Insert(index++,
                    configuration.CreateIntermediatePoint3(
                        configuration.GetOffset(sourceNode), (configuration.GetSecondDimensionOffset(targetNode) + configuration.GetSecondDimensionOffset(sourceNode))/2));
                transition.RoutingPoints.Insert(index,
                    configuration.CreateIntermediatePoint3(
                        configuration.GetOffset(targetNode), (configuration.GetSecondDimensionOffset(targetNode) + configuration.GetSecondDimensionOffset(sourceNode))/2));
                return;
            }

            if(sourceInBetween && !targetInBetween)
            {
                // Only the source uses a main-axis side, so one corner sits at the target's main
                // center, level with the source.
                transition.RoutingPoints.Insert(index,
                    configuration.CreateIntermediatePoint3(configuration.GetOffset(targetNode),
                        configuration.GetSecondDimensionOffset(sourceNode)));
                return;
            }

            // Remaining case: only the target uses a main-axis side, so the corner sits at the
            // source's main center, level with the target.
            transition.RoutingPoints.Insert(index,
                configuration.CreateIntermediatePoint3(configuration.GetOffset(sourceNode),
                    configuration.GetSecondDimensionOffset(targetNode)));
        }
    }
}
