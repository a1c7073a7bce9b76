/*
 * Represents a directed edge between two nodes, with styling, highlight and label properties that
 * raise change notifications only when a value actually changes. Endpoints are set together
 * through SetConnection, which keeps each node's IncomingEdges and OutgoingEdges lists in step
 * with this edge. The transition also acts as a spatial-index entry: GetBoundingBox lazily caches
 * an axis-aligned box spanning both endpoints' top-left corners and each control point, and
 * CenterX, CenterY and Contains read that box. Changing the endpoints or the control points drops
 * the cached box, so the next query rebuilds it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using telnelor.GeometryWpf;
using telnelor.GraphWpf.Arrangement;

namespace telnelor.GraphWpf.Models
{
    public class Transition : NotifyingObject, IHilbertTreeNode
    {
        public int GenericInt;
        private double _magnitude = 1.0;
        private Brush _brush = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// Cached bounds; null means stale, and readers call GetBoundingBox to rebuild it before
        /// use.
        /// </summary>
        private ComputationalRectangle _boundingBox;
        /// <summary>
        /// Private and exposed only as an IEnumerable, so edits go through the control-point
        /// methods at the bottom, which invalidate the box.
        /// </summary>
        private readonly IList<Point> _controlPoints = new List<Point>();
        private bool _isHighlighted;
        private string _sourceText;
        private string _targetText;
        private INode _source;
        private INode _target;
        private TransitionCapital _sourceCapital;
        private TransitionCapital _targetCapital;
        private Visibility _visibility;
        private TransitionStyle _transitionStyle;

        /// <summary>
        /// New transitions start with an empty routing list, an arrow at the target end and
        /// vertical two-point routing; the field initialisers set Magnitude to 1 and Brush to
        /// black.
        /// </summary>
        public Transition()
        {
            RoutingPoints = new List<Point>();
            TargetCapital = TransitionCapital.Arrow;
            RoutingStyle = Arrangement.RoutingStyle.TwoPointVertical;
        }

        /// <summary>
        /// Kept apart from the control points: it is not part of the bounding box, and the
        /// control-point methods leave it unchanged.
        /// </summary>
        internal List<Point> RoutingPoints { get; private set; }

        public ConnectorOrientation SourceOrientation { get; set; }
        public ConnectorOrientation TargetOrientation { get; set; }
        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                if (value != _isHighlighted)
                {
                    _isHighlighted = value;
                    RaisePropertyChanged("IsHighlighted");
                }
            }
        }

        public double Magnitude
        {
            get
            {
                return _magnitude;
            }
            set
            {
                // Object.Equals compares the boxed doubles, so NaN counts as equal to NaN and
                // setting it twice raises nothing.
                if (!Equals(value, _magnitude))
                {
                    _magnitude = value;
                    RaisePropertyChanged("Magnitude");
                }
            }
        }

        public Brush Brush
        {
            get
            {
                return _brush;
            }
            set
            {
                if (!Equals(value, _brush))
                {
                    _brush = value;
                    RaisePropertyChanged("Brush");
                }
            }
        }

        public IEnumerable<Point> ControlPoints
        {
            get
            {
                return _controlPoints;
            }
        }

        public Arrangement.RoutingStyle RoutingStyle { get; set; }


        public int Category
        {
            get { return 1; }
        }

        /// <summary>
        /// Midpoint of the box's left and right edges, building the box first if it is stale; e.g.
        /// endpoints at x 10 and 50 plus a control point at x 70 span 10..70, giving 40.
        /// </summary>
        public double CenterX
        {
            get
            {
                if (_boundingBox == null)
                {
                    GetBoundingBox();
                }
                return (_boundingBox.L + _boundingBox.R) * 0.5;
            }
        }

        public double CenterY
        {
            get
            {
                if (_boundingBox == null)
                {
                    GetBoundingBox();
                }
                return (_boundingBox.T + _boundingBox.B) * 0.5;
            }
        }

        public string SourceText
        {
            get { return _sourceText; }
            set
            {
                if (!Equals(value, _sourceText))
                {
                    _sourceText = value;
                    RaisePropertyChanged("SourceText");
                }
            }
        }

        public string TargetText
        {
            get { return _targetText; }
            set
            {
                if (!Equals(value, _targetText))
                {
                    _targetText = value;
                    RaisePropertyChanged("TargetText");
                }
            }
        }

        /// <summary>
        /// Spans only the top-left corners (Left, Top) of source and target, not their sizes, plus
        /// each control point. Both endpoints must be set, so SetConnection has to run before the
        /// first call. Example: source at (10,20), target at (50,5) and one control point at
        /// (70,40) give x from 10 to 70 and y from 5 to 40.
        /// </summary>
        public ComputationalRectangle GetBoundingBox()
        {
            if (_boundingBox == null)
            {
                double minX = System.Math.Min(Source.Left, Target.Left);
                double maxX = System.Math.Max(Source.Left, Target.Left);
                double minY = System.Math.Min(Source.Top, Target.Top);
                double maxY = System.Math.Max(Source.Top, Target.Top);
                foreach (var pt in _controlPoints)
                {
                    minX = System.Math.Min(minX, pt.X);
                    maxX = System.Math.Max(maxX, pt.X);
                    minY = System.Math.Min(minY, pt.Y);
                    maxY = System.Math.Max(maxY, pt.Y);
                }

                _boundingBox = new ComputationalRectangle(minX, minY, maxX, maxY);
            }
            return _boundingBox;
        }

        /// <summary>
        /// Overlap is judged on the bounding box rather than the drawn path, and the range shape
        /// decides the answer.
        /// </summary>
        public ShapeOverlapping Contains(ComputationalShape range)
        {
            if (_boundingBox == null)
            {
                GetBoundingBox();

            }
            return range.Contains(_boundingBox);
        }

        public double GetDistanceFrom(Point pt)
        {
            throw new System.NotSupportedException();
        }

        public double GetLevelOfDetailFactor()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Both arguments must be non-null, because the new endpoints are dereferenced without
        /// checks. Rewiring to the same pair leaves each list holding this edge once, and a
        /// self-loop puts it in both lists of the one node.
        /// </summary>
        public void SetConnection(INode source, INode target)
        {
            // Detach from the previous endpoints first so a rewired edge does not stay in the old
            // nodes' lists.
            if (Source != null && Source.OutgoingEdges.Contains(this))
            {
                Source.OutgoingEdges.Remove(this);
            }

            if (Target != null && Target.IncomingEdges.Contains(this))
            {
                Target.IncomingEdges.Remove(this);
            }

            Source = source;
            Target = target;
            // The box spans the endpoints, so it is built anew for the new ones.
            _boundingBox = null;

            if (!Source.OutgoingEdges.Contains(this))
            {
                Source.OutgoingEdges.Add(this);
            }
            if (!Target.IncomingEdges.Contains(this))
            {
                Target.IncomingEdges.Add(this);
            }
        }

        /// <summary>
        /// The setter is private, so only SetConnection changes the endpoint, and the edge lists
        /// and cached box change with it.
        /// </summary>
        public INode Source
        {
            get { return _source; }
            private set
            {
                if (!ReferenceEquals(value, _source))
                {
                    _source = value;
                    RaisePropertyChanged("Source");
                }
            }
        }

        public INode Target
        {
            get { return _target; }
            private set
            {
                if (!ReferenceEquals(value, _target))
                {
                    _target = value;
                    RaisePropertyChanged("Target");
                }
            }
        }

        public TransitionCapital SourceCapital
        {
            get { return _sourceCapital; }
            set
            {
                if (value != _sourceCapital)
                {
                    _sourceCapital = value;
                    RaisePropertyChanged("SourceCapital");
                }
            }
        }

        public TransitionCapital TargetCapital
        {
            get { return _targetCapital; }
            set
            {
                if (value != _targetCapital)
                {
                    _targetCapital = value;
                    RaisePropertyChanged("TargetCapital");
                }
            }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (value != _visibility)
                {
                    _visibility = value;
                    RaisePropertyChanged("Visibility");
                }
            }
        }

        public TransitionStyle TransitionStyle
        {
            get { return _transitionStyle; }
            set
            {
                if (value != _transitionStyle)
                {
                    _transitionStyle = value;
                    RaisePropertyChanged("TransitionStyle");
                }
            }
        }

        /// <summary>
        /// SubGraph.Arrange calls this on every transition before laying out again.
        /// </summary>
        public void ClearControlPoints()
        {
            _controlPoints.Clear();
            _boundingBox = null; //when this is a loop, or when the control points are being readjusted,
            //the generic bounding box results in rendering artifacts, so we need to recalculate it
        }

        /// <summary>
        /// The index must be within the current list; List.RemoveAt throws otherwise.
        /// </summary>
        public void RemoveControlPoint(int index)
        {
            _controlPoints.RemoveAt(index);
            _boundingBox = null; //when this is a loop, or when the control points are being readjusted,
            //the generic bounding box results in rendering artifacts, so we need to recalculate it
        }

        public void AddControlPoint(Point point)
        {
            _controlPoints.Add(point);
            _boundingBox = null; //when this is a loop, or when the control points are being readjusted,
            //the generic bounding box results in rendering artifacts, so we need to recalculate it
        }
    }
}
