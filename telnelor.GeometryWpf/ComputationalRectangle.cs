using System;
using System.Windows;

namespace telnelor.GeometryWpf
{
    /// <summary>
    /// This class allows us to do computations on rectangular 
    /// shapes (location, size and the like)
    /// If you need it, you can convert it back to a System.Windows.Rect
    /// class
    /// </summary>
    public class ComputationalRectangle : ComputationalShape
    {
        #region Fields

        /// <summary>
        /// Left border of the rectangle
        /// </summary>
        public double L;
        /// <summary>
        /// Top border of this rectangle
        /// </summary>
        public double T;
        /// <summary>
        /// Right border of this rectangle
        /// </summary>
        public double R;
        /// <summary>
        /// Bottom border of the rectangle
        /// </summary>
        public double B;

        #endregion

        #region inherited
        /// <summary>
        /// Gets the width of this shape
        /// </summary>
        /// <returns>the width</returns>
        public double GetWidth()
        {
            // Abs keeps width and height non-negative even if the borders are given swapped. The
            // Contains tests still assume L <= R and T <= B.
            return Math.Abs(R - L);
        }

        /// <summary>
        /// Gets the height of this shape
        /// </summary>
        /// <returns>the height</returns>
        public double GetHeight()
        {
            return Math.Abs(B - T);
        }

        #endregion


        #region .ctor

        /// <summary>Initializes a new rectangle </summary>
        public ComputationalRectangle() : base() 
        {
            // A rectangle is its own bounding box, so the inherited members work on this instance.
            BoundingBox = this;
        }

        /// <summary>Initializes a new rectangle </summary>
        public ComputationalRectangle(double left, double top, double right, double bottom)
            : this()
        {
            this.L = left;
            this.R = right;
            this.T = top;
            this.B = bottom;
            BoundingBox = this;
        }

        #endregion

        #region public Contains methods

        public override bool Contains(Point pt)
        {
            return L <= pt.X && R >= pt.X && T <= pt.Y && B >= pt.Y;
        }

        /// <summary>
        /// Tests whether the given coordinates lie within the this rectangle
        /// </summary>
        public override bool Contains(double x, double y)
        {
            return L <= x && R >= x && T <= y && B >= y;
        }

        /// <summary>
        /// Tests whether the given rectangle lies within or overlaps this rectangle
        /// </summary>
        /// <returns><see cref="ShapeOverlapping.Contains"/> when the rect fully lies within this rectangle,
        /// <see cref="ShapeOverlapping.Intersects"/> when they are not disjunct, but the rect is not fully inside this rectangle
        /// and <see cref="ShapeOverlapping.Outside"/> when they are disjunct</returns>
        public override ShapeOverlapping Contains(ComputationalRectangle rect)
        {
            // Edges that touch count as overlap, because the comparisons are strict.
            if (L > rect.R || R < rect.L || T > rect.B || B < rect.T)
            {
                return ShapeOverlapping.Outside;
            }
            int lrcount = 0;
            int tbcount = 0;
            if (L > rect.L)
                lrcount++;
            if (R < rect.R)
                lrcount++;
            if (T > rect.T)
                tbcount++;
            if (B < rect.B)
                tbcount++;
            // Contains is returned only when no edge of the given rectangle sticks out beyond this
            // one. Shared edges still count as inside.
            if (lrcount == 0 && tbcount == 0)
                return ShapeOverlapping.Contains;
            return ShapeOverlapping.Intersects;
        }
        #endregion
    }
}
