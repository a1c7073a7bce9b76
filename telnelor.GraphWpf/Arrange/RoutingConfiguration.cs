/*
 * Bundles axis-specific accessors and connector choices so routing code is written once in terms
 * of a main axis and a second axis. Horizontal takes X as the main axis and Vertical takes Y.
 * Offsets read node centers and extents read full width or height.
 */
using System;
using System.Windows;

namespace telnelor.GraphWpf.Arrange
{
    class RoutingConfiguration
    {
        internal Func<Node, double> GetOffset;
        internal Func<Node, double> GetExtent;
        internal Func<Node, double> GetSecondDimensionOffset;
        internal Func<Node, double> GetSecondDimensionExtent;

        /// <summary>
        /// The three factories turn axis values into screen Points: one takes a main value plus a
        /// point's second coordinate, one a point's main coordinate plus a second value, and one
        /// two raw values.
        /// </summary>
        internal Func<double, Point, Point> CreateIntermediatePoint;
        internal Func<Point, double, Point> CreateIntermediatePoint2;
        internal Func<double, double, Point> CreateIntermediatePoint3;

        /// <summary>
        /// The default connector faces increasing main-axis values (Right or Bottom); the
        /// second-axis default faces decreasing second-axis values (Top or Left).
        /// </summary>
        internal ConnectorOrientation ConnectorDefault;
        internal ConnectorOrientation ConnectorAlternate;

        internal ConnectorOrientation ConnectorSecondDimensionDefault;
        internal ConnectorOrientation ConnectorSecondDimensionAlternate;

        /// <summary>
        /// Main axis X: CreateIntermediatePoint3(160, 30) gives (160, 30).
        /// </summary>
        internal static RoutingConfiguration Horizontal = new RoutingConfiguration()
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
        /// Main axis Y: the same call gives (30, 160), so the main value lands in Y.
        /// </summary>
        internal static RoutingConfiguration Vertical = new RoutingConfiguration()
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
    }
}
