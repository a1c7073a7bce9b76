/*
 * Defines the end shapes a transition can carry, combined by adding the Across or Circle bit to a
 * base shape. It also provides a one-way WPF value converter that turns a transition's source and
 * target labels into text geometry. The source label sits beside the route's first point and the
 * target label beside its last point.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Threading;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf
{
    public enum TransitionCapital
    {
        Plain = 0,
        Arrow = 1,
        Trident = 2,
        Rectangle = 4,
        Across = 8,
        Circle = 16,
        /// <summary>
        /// Combined members add their bits, e.g. ArrowAcross = 1 + 8 = 9.
        /// </summary>
        ArrowAcross = Arrow + Across,
        TridentAcross = Trident + Across,
        RectangleAcross = Rectangle + Across,
        ArrowCircle = Arrow + Circle,
        TridentCircle = Trident + Circle,
        RectangleCircle = Rectangle + Circle
    }

    public class TransitionToTextGeometryConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Any input that is not a Transition, null included, yields null.
            Transition transition = value as Transition;
            if (transition == null)
                return null;

            // RoutingPoints must hold at least one point, or indexing throws.
            Point start = transition.RoutingPoints[0];
            Point end = transition.RoutingPoints[transition.RoutingPoints.Count - 1];

            GeometryGroup geometryGroup = new GeometryGroup();

            // A blank label adds no geometry, so two blank labels return an empty group.
            if (!String.IsNullOrWhiteSpace(transition.SourceText))
            {
                FormattedText text = new FormattedText(
                    transition.SourceText ?? "",
                    Thread.CurrentThread.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"),
                    12d, transition.Brush);
                // Source label starts 3 right of and 6 below the start point.
                Geometry glyph = text.BuildGeometry(new Point(start.X + 3, start.Y + 6));
                geometryGroup.Children.Add(glyph);
            }
            if (!String.IsNullOrWhiteSpace(transition.TargetText))
            {
                FormattedText text2 = new FormattedText(
                    transition.TargetText ?? "",
                    Thread.CurrentThread.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"),
                    12d, transition.Brush);

                // The target label is right-aligned to end 3 left of the end point; e.g. end X 200
                // and width 50 start it at 147.
                Geometry glyph2 = text2.BuildGeometry(new Point(end.X - 3 - text2.Width, end.Y + 6));
                geometryGroup.Children.Add(glyph2);
            }

            return geometryGroup;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // One-way only: geometry cannot be turned back into a transition.
            throw new NotSupportedException();
        }
    }
}
