using System;
using System.Linq;
using System.Windows;

namespace telnelor.GeometryWpf
{
    /// <summary>A base class for all shapes that are not Rect (Circle, Triangle ...) </summary>
    public abstract class ComputationalShape
    {
        /// <summary>
        /// Gets or sets the bounding rectangle for this shape
        /// </summary>
        /// <value>The bounding rect</value>
        public ComputationalRectangle BoundingBox
        {
            // The default implementation delegates every test to this box, so it must be set
            // before any Contains, Width, Height or distance call, or they throw on null.
            get
            {
                return _boundingBox;
            }
            set 
            {
                _boundingBox = value;
            }
        }

        private ComputationalRectangle _boundingBox;

        /// <summary>Returns the width of the bounding box</summary>
        public virtual double Width
        {
            get 
            {
                return _boundingBox.GetWidth();
            }
        }

        /// <summary>Returns the height of the bounding box</summary>
        public virtual double Height
        {
            get 
            {
                return _boundingBox.GetHeight();
            }
        }

        /// <summary>Tests whether the given point lies within this shape</summary>
        public virtual bool Contains( Point pt)
        {
            return _boundingBox.Contains(pt);
        }

        /// <summary>Tests whether the given coordinates lie within the this shape</summary>
        public virtual bool Contains(double x, double y)
        {
            return _boundingBox.Contains(x, y);
        }

        /// <summary>
        /// Tests whether the given rectangle lies within or overlaps this shape
        /// </summary>
        /// <returns><see cref="ShapeOverlapping.Contains"/> when the rect fully lies within this shape,
        /// <see cref="ShapeOverlapping.Intersects"/> when they are not disjunct, but the rect is not fully inside this shape
        /// and <see cref="ShapeOverlapping.Outside"/> when they are disjunct</returns>
        public virtual ShapeOverlapping Contains(ComputationalRectangle rect)
        {
            return _boundingBox.Contains(rect);
        }

        /// <summary>
        /// Distance from the point to the nearest edge or corner of the rectangle, assuming T is
        /// the smaller Y and B the larger. The nine cases are the eight regions around the box plus
        /// the inside. Example: box (0,0)-(10,10) and point (13,14) gives sqrt(3² + 4²) = 5.
        /// </summary>
        protected static double GetDistance(ComputationalRectangle rect, Point pt)
        {
                // Point lies left of the box, so the nearest X on the box is L.
                if (pt.X < rect.L)
                {
                    if (pt.Y < rect.T)
                    {
                        return Math.Sqrt((rect.L - pt.X) * (rect.L - pt.X) + (pt.Y - rect.T) * (pt.Y - rect.T));
                    }
                    else if (pt.Y > rect.B)
                    {
                        return Math.Sqrt((rect.L - pt.X) * (rect.L - pt.X) + (pt.Y - rect.B) * (pt.Y - rect.B));
                    }
                    else
                        return rect.L - pt.X;
                }
                else if (pt.X > rect.R)
                {
                    if (pt.Y < rect.T)
                    {
                        return Math.Sqrt((rect.R - pt.X) * (rect.R - pt.X) + (pt.Y - rect.T) * (pt.Y - rect.T));
                    }
                    else if (pt.Y > rect.B)
                    {
                        return Math.Sqrt((rect.R - pt.X) * (rect.R - pt.X) + (pt.Y - rect.B) * (pt.Y - rect.B));
                    }
                    else
                        return pt.X - rect.R;
                }
                else
                {
                    // The point is within the horizontal extent, so only the vertical gap counts,
                    // and it is zero when the point is inside or on the border.
                    if (pt.Y < rect.T)
                    {
                        return rect.T - pt.Y;
                    }
                    else if (pt.Y > rect.B)
                    {
                        return pt.Y - rect.B;
                    }
                    else
                        return 0;
                }

        }

        /// <summary>
        /// Returns the distance of the point to the box
        /// </summary>
        public virtual double GetDistanceFrom(Point pt)
        {
            // A point inside or on the border of the box gives 0, so distances for overlapping
            // items are all equal.
            return GetDistance(_boundingBox,pt);
        }
    }
}
