using System.Windows;
using System.Windows.Media;
using telnelor.GeometryWpf;

namespace telnelor.MatrixWpf.Models
{
    /// <summary>
    /// Display data for one matrix cell; each setter raises change notification under the property
    /// name.
    /// </summary>
    public class Cell: NotifyingObject, IHilbertTreeNode
    {
        private string _text;
        private Brush _background;

        /// <summary>
        /// The row and column of the cell; -1 stands for the header above the columns or left of
        /// the rows.
        /// </summary>
        public int Row { get; set; }
        public int Column { get; set; }

        /// <summary>
        /// Where the matrix placed the cell, in panel co-ordinates.
        /// </summary>
        public ComputationalRectangle Bounds { get; set; }

        public double CenterX { get { return 0.5 * (Bounds.L + Bounds.R); } }
        public double CenterY { get { return 0.5 * (Bounds.T + Bounds.B); } }
        public int Category { get { return 1; } }

        public ComputationalRectangle GetBoundingBox()
        {
            return Bounds;
        }

        public ShapeOverlapping Contains(ComputationalShape range)
        {
            return range.Contains(Bounds);
        }

        public double GetDistanceFrom(Point pt)
        {
            return Bounds.GetDistanceFrom(pt);
        }

        public double GetLevelOfDetailFactor()
        {
            return 1;
        }

        public string Text
        {
            get { return _text;}
            set { SetNotifyingField(ref _text, value, "Text"); }
        }

        public Brush Background
        {
            get { return _background; }
            set { SetNotifyingField(ref _background, value, "Background"); }
        }
    }
}
