/*
 * Turns a bound Transition into the Geometry that draws it. Convert first has the routing mediator
 * compute the transition's routing points, then builds one unfilled figure for the line and adds
 * any end marks as further children of a GeometryGroup. The line is a closed four-arc loop when
 * source and target are the same node, a Bézier chain for the Bezier style, and a polyline
 * otherwise. CalculateHeadAndTail stores the sine and cosine of a mark's direction in two fields,
 * and CalculateExtraHeader reads them, so it must run right after the head it belongs to.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using Point = System.Windows.Point;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf
{
    /// <summary>
    /// Bit-flag end styles: the low values name a head shape, Across and Circle add a crossbar or a
    /// small circle, and the combined members OR one head with one of these.
    /// </summary>
    public enum EndPointStyle
    {
        Plain = 0,
        Arrow = 1,
        Trident = 2,
        Rectangle = 4,
        Across = 8,
        Circle = 0x10,

        ArrowAcross = Arrow | Across,
        TridentAcross = Trident | Across,
        RectangleAcross = Rectangle | Across,

        ArrowCircle = Arrow | Circle,
        TridentCircle = Trident | Circle,
        RectangleCircle = Rectangle | Circle
    }

    public class TransitionToGeometryConverter : IValueConverter
    {
        #region Public interface

        /// <summary>
        /// Defaults give a head 10 units long along the line and 5 units each side of it.
        /// </summary>
        public TransitionToGeometryConverter()
        {
            CapitalWidth = 5;
            CapitalHeight = 10;
        }

        /// <summary>
        /// Gets/sets height of a end point.
        /// </summary>
        public double CapitalHeight { get; set; }
        /// <summary>
        /// Gets/sets width of a end point.
        /// </summary>
        public double CapitalWidth { get; set; }

        #endregion
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a Transition yields null, so the binding uses its null value.
            Transition transition = value as Transition;
            if (transition == null)
                return null;

            // get source & target end
            INode from = transition.Source;
            INode to = transition.Target;

            // Routing must run before RoutingPoints is read; the indexing below assumes it leaves
            // at least one point.
            DetermineControlPoints(transition);
            Point startPoint = transition.RoutingPoints[0];
            Point endPoint = transition.RoutingPoints[transition.RoutingPoints.Count - 1];

            GeometryGroup geo = new GeometryGroup();
            PathGeometry tmpPath = new PathGeometry();
            PathFigure aFigure = new PathFigure();
            tmpPath.Figures.Add(aFigure);
            // The line is stroke-only; filling is left to the end marks.
            aFigure.IsFilled = false;

            // self transition
            if (from == to)
                startPoint = CalculateSelfReference(startPoint, aFigure);
            // bezier
            else if (transition.TransitionStyle == TransitionStyle.Bezier)
                CalculateBezierSpline(transition, startPoint, endPoint, aFigure);
            //poly line
            else
                CalculatePolyLine(transition, ref startPoint, ref endPoint, aFigure);
            // The line is added before the marks so they are drawn over it.
            geo.Children.Add(tmpPath);
            CalculateLineCapitals(transition, from, to, ref startPoint, ref endPoint, geo);

            return geo;
        }

        /// <summary>
        /// Starts at the first routing point, passes through every interior point and ends with a
        /// line to the last; with only two points the polyline is empty and a single straight
        /// segment remains.
        /// </summary>
        private static void CalculatePolyLine(Transition transition, ref Point startPoint, ref Point endPoint, PathFigure figure)
        {
            figure.StartPoint = startPoint;
            PointCollection pc = new PointCollection();
            for (int i = 1; i < transition.RoutingPoints.Count - 1; i++)
                pc.Add(transition.RoutingPoints[i]);
            figure.Segments.Add(new PolyLineSegment { Points = pc });
            figure.Segments.Add(new LineSegment { Point = endPoint });
        }

        private void CalculateLineCapitals(Transition transition, INode sourceNode, INode targetNode, ref Point startPoint, ref Point endPoint, GeometryGroup group)
        {
            // A self-loop gets no source mark; its target mark alone sits on the loop.
            if (transition.SourceCapital != TransitionCapital.Plain && sourceNode != targetNode)
            {
                // The head points from the start point toward the next routing point, or toward
                // the end point when there is no interior point.
                Geometry g = CalculateHeadAndTail(transition.SourceCapital, startPoint, transition.RoutingPoints.Count <= 2 ? endPoint : transition.RoutingPoints[1]);
                if (g != null)
                {
                    group.Children.Add(g);
                    if (transition.SourceCapital >= TransitionCapital.Across)
                        group.Children.Add(CalculateExtraHeader(startPoint, transition.SourceCapital));
                }
            }
            if (transition.TargetCapital != TransitionCapital.Plain)
            {
                // For a self-loop the target mark is placed at the start point, where the loop
                // begins and ends.
                if (sourceNode == targetNode)
                {
                    Geometry g = CalculateHeadAndTail(transition.TargetCapital, startPoint, transition.RoutingPoints.Count <= 2 ? startPoint : transition.RoutingPoints[transition.RoutingPoints.Count - 2]);
                    if (g != null)
                    {
                        group.Children.Add(g);
                        if (transition.TargetCapital >= TransitionCapital.Across)
                            group.Children.Add(CalculateExtraHeader(startPoint, transition.TargetCapital));
                    }
                }
                else
                {
                    // The target head points from the end point back toward the second-to-last
                    // routing point, or toward the start when there is none between.
                    Geometry g = CalculateHeadAndTail(transition.TargetCapital, endPoint, transition.RoutingPoints.Count <= 2 ? startPoint : transition.RoutingPoints[transition.RoutingPoints.Count - 2]);
                    if (g != null)
                    {
                        group.Children.Add(g);
                        if (transition.TargetCapital >= TransitionCapital.Across)
                            group.Children.Add(CalculateExtraHeader(endPoint, transition.TargetCapital));
                    }
                }
            }
        }

        private static void DetermineControlPoints(Transition transition)
        {
            Arrangement.RoutingMediator.CalculateRouting(transition);
        }

        /// <summary>
        /// Draws four cubic Béziers that form a closed loop 25 units across, whose left edge passes
        /// through the start point and whose centre lies 12.5 units to its right; the start point
        /// is returned unchanged.
        /// </summary>
        private static Point CalculateSelfReference(Point startPoint, PathFigure figure)
        {
            Point co = new Point(startPoint.X, startPoint.Y - 12.5);

            figure.StartPoint = new Point(co.X, co.Y + 12.5);
            figure.Segments.Add(new BezierSegment { Point1 = new Point(co.X, co.Y + 5.66547625), Point2 = new Point(co.X + 5.66547625, co.Y), Point3 = new Point(co.X + 12.5, co.Y) });
            figure.Segments.Add(new BezierSegment { Point1 = new Point(co.X + 19.33452425, co.Y), Point2 = new Point(co.X + 25, co.Y + 5.66547625), Point3 = new Point(co.X + 25, co.Y + 12.5) });
            figure.Segments.Add(new BezierSegment { Point1 = new Point(co.X + 25, co.Y + 19.33452425), Point2 = new Point(co.X + 19.33452425, co.Y + 25), Point3 = new Point(startPoint.X + 12.5, co.Y + 25) });
            figure.Segments.Add(new BezierSegment { Point1 = new Point(co.X + 5.66547625, co.Y + 25), Point2 = new Point(co.X, co.Y + 19.33452425), Point3 = new Point(co.X, co.Y + 12.5) });
            return startPoint;
        }

        /// <summary>
        /// The number of routing points picks the curve: 2 gives a straight line, 3 a quadratic
        /// Bézier with the middle point as control, 4 a single cubic Bézier with the two middle
        /// points as controls.
        /// </summary>
        private static void CalculateBezierSpline(Transition transition, Point startPoint, Point endPoint, PathFigure figure)
        {
            figure.StartPoint = startPoint;
            int count = transition.RoutingPoints.Count;
            if (count == 4)
            {
                figure.Segments.Add(new BezierSegment { Point1 = transition.RoutingPoints[1], Point2 = transition.RoutingPoints[2], Point3 = endPoint });
                return;
            }
            if (count == 2)
            {
                figure.Segments.Add(new LineSegment { Point = endPoint });
                return;
            }
            if (count == 3)
            {
                figure.Segments.Add(new QuadraticBezierSegment { Point1 = transition.RoutingPoints[1], Point2 = endPoint });
                return;
            }

            // A PolyQuadraticBezierSegment takes points in pairs of control point and end point,
            // so the list must have an even length. With 5 points, the 3 interior points plus the
            // end make 4, giving two curves; with 6, the 4 interior points plus the start and end
            // make 6, giving three curves.
            PointCollection tempList = new PointCollection();
            for (int i = 1; i < transition.RoutingPoints.Count - 1; i++)
                tempList.Add(transition.RoutingPoints[i]);
            if (count % 2 == 1)
            {
                tempList.Add(endPoint);
            }
            else
            {
                tempList.Insert(0, startPoint);
                tempList.Add(endPoint);
            }
            figure.Segments.Add(new PolyQuadraticBezierSegment { Points = tempList });
        }

        private Geometry CalculateHeadAndTail(TransitionCapital ts, Point start, Point end)
        {
            // The angle runs from the mark's tip toward the line, so each shape is built pointing
            // back along the edge.
            double angle = Math.Atan2(end.Y - start.Y, end.X - start.X);

            // Kept in fields for the Create methods and for the CalculateExtraHeader call that
            // follows.
            _sint = Math.Sin(angle);
            _cost = Math.Cos(angle);

            PathFigure path = null;

            // Keeps only the bits of Across - 1, so a style combined with a crossbar or circle
            // still matches its head shape.
            switch (ts & (TransitionCapital.Across - 1))
            {
                case TransitionCapital.Rectangle:
                    path = CreateCapitalRectangle(start);
                    break;

                case TransitionCapital.Arrow:
                    path = CreateCapitalArrow(start);
                    break;

                case TransitionCapital.Trident:
                    path = CreateCapitalTrident(start);
                    break;
            }

            // A style with no head shape, such as Across alone, has no mark.
            if (path == null)
                return null;

            PathGeometry pathg = new PathGeometry();
            pathg.FillRule = FillRule.Nonzero;
            pathg.Figures.Add(path);
            return pathg;
        }

        /// <summary>
        /// Places the extra mark 1.5 times CapitalHeight along the line from the tip, using the
        /// direction left by the last CalculateHeadAndTail call. With the defaults and a line
        /// running right, a crossbar spans from 15 units along the line and 5 units below it to 5
        /// units above it. Across is tested first, so if both flags are set only the crossbar is
        /// drawn.
        /// </summary>
        private Geometry CalculateExtraHeader(Point start, TransitionCapital style)
        {
            if ((style & TransitionCapital.Across) == TransitionCapital.Across)
            {
                Point p1 = new Point(start.X + (CapitalHeight * 1.5 * _cost - CapitalWidth * _sint),
                                     start.Y + (CapitalHeight * 1.5 * _sint + CapitalWidth * _cost));
                Point p2 = new Point(start.X + (CapitalHeight * 1.5 * _cost + CapitalWidth * _sint),
                                     start.Y - (CapitalWidth * _cost - CapitalHeight * 1.5 * _sint));
                return new LineGeometry { StartPoint = p1, EndPoint = p2 };
            }
            else if ((style & TransitionCapital.Circle) == TransitionCapital.Circle)
            {
                Point p1 = new Point(start.X + CapitalHeight * 1.5 * _cost,
                                     start.Y + CapitalHeight * 1.5 * _sint);
                // The circle's diameter equals CapitalWidth, 5 with the defaults.
                return new EllipseGeometry { Center = p1, RadiusX = CapitalWidth * 0.5, RadiusY = CapitalWidth * 0.5 };
            }
            return null;
        }

        /// <summary>
        /// Builds an unfilled 6 by 6 square from fixed offsets that do not depend on CapitalWidth
        /// or CapitalHeight: one side runs across the tip, 3 units each way, and the square extends
        /// 6 units along the line.
        /// </summary>
        private PathFigure CreateCapitalRectangle(Point start)
        {
            Point t1 = new Point(start.X - 3 * _sint, start.Y + 3 * _cost);
            Point t2 = new Point(start.X + 3 * _sint, start.Y - 3 * _cost);
            Point t3 = new Point(start.X + (6 * _cost - 3 * _sint),
                                 start.Y + (6 * _sint + 3 * _cost));
            Point t4 = new Point(start.X + (6 * _cost + 3 * _sint),
                                 start.Y - (3 * _cost - 6 * _sint));
            PathFigure result = new PathFigure { StartPoint = t1, IsClosed = true, IsFilled = false };
            result.Segments.Add(new LineSegment { Point = t2 });
            result.Segments.Add(new LineSegment { Point = t4 });
            result.Segments.Add(new LineSegment { Point = t3 });
            return result;
        }

        /// <summary>
        /// Builds an unfilled triangle whose base lies across the tip, CapitalWidth to each side,
        /// and whose apex is CapitalHeight along the line; with the defaults and a line running
        /// right from (0,0), the corners are (0,5), (10,0) and (0,-5).
        /// </summary>
        private PathFigure CreateCapitalTrident(Point start)
        {
            Point t1 = new Point(start.X - CapitalWidth * _sint,
                                 start.Y + CapitalWidth * _cost);
            Point t2 = new Point(start.X + CapitalWidth * _sint,
                                 start.Y - CapitalWidth * _cost);
            Point t3 = new Point(start.X + CapitalHeight * _cost,
                                 start.Y + CapitalHeight * _sint);

            PathFigure result = new PathFigure { StartPoint = start, IsClosed = true, IsFilled = false };
            result.Segments.Add(new LineSegment { Point = t1 });
            result.Segments.Add(new LineSegment { Point = t3 });
            result.Segments.Add(new LineSegment { Point = t2 });
            return result;
        }

        /// <summary>
        /// Builds a filled triangle with its point at the tip, opening CapitalHeight back along the
        /// line to a base CapitalWidth either side; with the defaults and a line running right from
        /// (0,0), the corners are (0,0), (10,5) and (10,-5).
        /// </summary>
        private PathFigure CreateCapitalArrow(Point start)
        {
            Point t1 = new Point(start.X + (CapitalHeight * _cost - CapitalWidth * _sint),
                                 start.Y + (CapitalHeight * _sint + CapitalWidth * _cost));
            Point t2 = new Point(start.X + (CapitalHeight * _cost + CapitalWidth * _sint),
                                     start.Y - (CapitalWidth * _cost - CapitalHeight * _sint));

            PathFigure result = new PathFigure { StartPoint = start, IsClosed = true, IsFilled = true };
            result.Segments.Add(new LineSegment { Point = t1 });
            result.Segments.Add(new LineSegment { Point = t2 });
            return result;
        }

        private Geometry DrawPoint(Point center)
        {
            return new EllipseGeometry { Center = center, RadiusX = 2, RadiusY = 2 };
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
        #region Private fields

        /// <summary>
        /// Cosine and sine of the current mark's direction, overwritten by every
        /// CalculateHeadAndTail call.
        /// </summary>
        private double _cost, _sint;

        #endregion

    }
}
