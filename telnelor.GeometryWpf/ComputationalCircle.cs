using System;
using System.Linq;
using System.Windows;

namespace telnelor.GeometryWpf
{
    /// <summary>
    /// An instance of this class represents a Circle
    /// </summary>
    public class ComputationalCircle : ComputationalShape
    {
        public ComputationalCircle() : base() { }

        /// <summary>
        /// Initializes the circle that fits the given boundaries best
        /// </summary>
        public ComputationalCircle(double left, double top, double right, double bottom )
        {
            CenterX = (left + right) / 2.0;
            CenterY = (top + bottom) / 2.0;
            // The smaller side decides the radius, so the circle fits inside a non-square box.
            // Example: box 0,0,10,4 gives center (5,2) and radius 2, while the bounding box stays
            // 10 by 4.
            Radius = Math.Min(right - left, bottom - top) / 2.0;
            _radius2 = Radius * Radius;
            BoundingBox = new ComputationalRectangle(left, top, right, bottom);
        }

        /// <summary>
        /// Initializes a new circle with the given center point and radius
        /// </summary>
        public ComputationalCircle(double cx, double cy, double radius)
        {
            CenterX = cx;
            CenterY = cy;
            Radius = radius;
            // The squared radius is cached so that Contains can compare squared distances without
            // a square root. It is only set here and in the other constructor, so the default
            // constructor leaves it at 0.
            _radius2 = Radius * Radius; // store R² as divisions during runtime is not favourable
            BoundingBox = new ComputationalRectangle(CenterX - radius, CenterY - radius, CenterX + radius, CenterY + radius);
        }

        public double CenterX;
        public double CenterY;
        public double Radius { get; private set; }

        private double _radius2;

        public override bool Contains(Point pt)
        {
            return Contains(pt.X, pt.Y);
        }

        public override bool Contains(double x, double y)
        {
            // Quick rejection against the bounding box. It also rejects points that the
            // squared-distance test would accept when the box given to the four-value constructor
            // is narrower than the circle.
            if (x < BoundingBox.L || x > BoundingBox.R || y < BoundingBox.T || y > BoundingBox.B)
            {
                return false;
            }
            // Pythagoras says:  |M|² = (x - xc)² + (y - yc)², and the rigth part is R²
            double m = (CenterX - x) * (CenterX - x) + (CenterY - y) * (CenterY - y);

            return m <= this._radius2;   // found no need to actually calculate |M|
        }

        public override ShapeOverlapping Contains(ComputationalRectangle rect)
        {
            // Testing the four corners works because the circle is convex: when all four corners
            // are inside, the whole rectangle is inside.
            ShapeOverlapping calcbb = BoundingBox.Contains(rect);
            if (calcbb == ShapeOverlapping.Outside)
            {
                return ShapeOverlapping.Outside;
            }
            int containcount = 0;
            if (Contains(rect.L, rect.T))
                containcount++;
            if (Contains(rect.L, rect.B))
                containcount++;
            if (Contains(rect.R, rect.T))
                containcount++;
            if (Contains(rect.R, rect.B))
                containcount++;
            if (containcount == 4)
                return ShapeOverlapping.Contains;

            // Zero corners inside does not mean disjoint, because a rectangle can cross the
            // circle's edge without a corner inside, or the circle can lie within the rectangle.
            // They are disjoint when the rectangle's nearest point to the centre lies outside.
            double gap = GetDistance(rect, new Point(CenterX, CenterY));
            if (containcount == 0 && gap * gap > _radius2)
                return ShapeOverlapping.Outside;

            return ShapeOverlapping.Intersects;

        }
    }
}
