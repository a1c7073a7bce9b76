/*
 * Holds the position, size, text, brushes and shape of one graph vertex, plus the lists of
 * Transition edges that enter and leave it. Each property setter ignores an unchanged value and
 * otherwise raises OnPropertyChanged. The Left and Top setters also announce CenterX and CenterY
 * so bound views follow moves. Position and size setters drop the cached ComputationalRectangle,
 * which GetBoundingBox rebuilds lazily and Contains hands to a range shape for overlap tests.
 * DeleteEdge edits only this node's lists, while DeleteIncoming and DeleteOutgoing also detach the
 * edge from the node at its other end.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using telnelor.GeometryWpf;

namespace telnelor.GraphWpf
{
    public partial class Node : NotifyingObject, IHilbertTreeNodeData
    {
        internal int __count2;
        internal int __count1;
        internal int __index;
        /// <summary>
        /// Each node gets its own brush instances, so changing one node's brush colour leaves other
        /// nodes alone. Stroke starts null.
        /// </summary>
        private Brush _background = new SolidColorBrush(Colors.White);

        /// <summary>
        /// Built lazily by GetBoundingBox and reset to null by the Left, Top, Width and Height
        /// setters whenever their value actually changes.
        /// </summary>
        private ComputationalRectangle _boundingBox;
        private Brush _foreground = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// IncomingEdges and OutgoingEdges hand these lists out directly, so callers add and remove
        /// Transition objects in place. Only DeleteIncoming and DeleteOutgoing also update the node
        /// at the other end.
        /// </summary>
        private List<Transition> _incomingEdges = new List<Transition>();

        private readonly List<Transition> _outgoingEdges = new List<Transition>();
        /// <summary>
        /// A new node starts as 100 by 100 at (0, 0).
        /// </summary>
        private double _height = 100;
        private double _left;
        private Brush _stroke;
        private double _top;
        private double _width = 100;
        private string _text;

        private NodeShape _nodeShape;

        private object _dataObject;

        public double Left
        {
            get { return _left; }
            set
            {
                // Skipping an equal value avoids clearing the box and raising notifications when
                // nothing changed. CenterX is announced too because it is computed from Left.
                if (value != _left)
                {
                    _left = value;
                    // The cached box no longer fits the node.
                    _boundingBox = null;
                    OnPropertyChanged("Left");
                    OnPropertyChanged("CenterX");
                }
            }
        }

        public double Top
        {
            get { return _top; }
            set
            {
                if (value != _top)
                {
                    _top = value;
                    _boundingBox = null;
                    OnPropertyChanged("Top");
                    OnPropertyChanged("CenterY");
                }
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                if (value != _text)
                {
                    _text = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        public Brush Stroke
        {
            get { return _stroke; }
            set
            {
                // Brushes compare by reference, so assigning a new brush of the same colour still
                // raises a notification.
                if (!ReferenceEquals(value, _stroke))
                {
                    _stroke = value;
                    OnPropertyChanged("Stroke");
                }
            }
        }

        public Brush Background
        {
            get { return _background; }
            set
            {
                if (!ReferenceEquals(value, _background))
                {
                    _background = value;
                    OnPropertyChanged("Background");
                }
            }
        }

        public Brush Foreground
        {
            get { return _foreground; }
            set
            {
                if (!ReferenceEquals(value, _foreground))
                {
                    _foreground = value;
                    OnPropertyChanged("Foreground");
                }
            }
        }

        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (value != _width)
                {
                    _width = value;
                    _boundingBox = null;
                    OnPropertyChanged("Width");
                }
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                if (value != _height)
                {
                    _height = value;
                    _boundingBox = null;
                    OnPropertyChanged("Height");
                }
            }
        }

        /// <summary>
        /// Computed with Left/Top as the top-left corner: Left 10 and Width 100 give X 60.
        /// </summary>
        public Point Center
        {
            get { return new Point(_left + _width * 0.5, _top + _height * 0.5); }
        }

        public NodeShape NodeShape
        {
            get
            {
                return _nodeShape;
            }
            set
            {
                if (value != _nodeShape)
                {
                    _nodeShape = value;
                    OnPropertyChanged("NodeShape");
                }
            }
        }

        /// <summary>
        /// Optional data object that this node represents.
        /// </summary>
        public object DataObject
        {
            get { return _dataObject; }
            set
            {
                // With both sides typed as object, != compares references, so an equal but
                // distinct object still notifies.
                if (_dataObject != value)
                {
                    _dataObject = value;
                    OnPropertyChanged("DataObject");
                }
            }
        }

        public List<Transition> IncomingEdges
        {
            get
            {
                return _incomingEdges;
            }
        }

        public List<Transition> OutgoingEdges
        {
            get { return _outgoingEdges; }
        }

        /// <summary>
        /// Returns Left as stored, the same point that GetBoundingBox uses as the centre.
        /// </summary>
        public double GetCenterX()
        {
            return _left;
        }

        public double GetCenterY()
        {
            return _top;
        }

        /// <summary>
        /// Treats Left/Top as the centre: Left 10, Width 100 gives X from -40 to 60. The box is
        /// cached on first call until position or size change.
        /// </summary>
        public ComputationalRectangle GetBoundingBox()
        {
            if (_boundingBox == null)
                _boundingBox = new ComputationalRectangle(Left - Width * 0.5, Top - Height * 0.5, Left + Width * 0.5, Top + Height * 0.5);
            return _boundingBox;
        }

        /// <summary>
        /// Passes the cached box to the range shape, so the result reflects the last position and
        /// size set through the properties.
        /// </summary>
        public ShapeOverlapping Contains(ComputationalShape range)
        {
            return range.Contains(GetBoundingBox());
        }

        /// <summary>
        /// Edits only this node's lists, so the Transition stays in the other node's list. Remove
        /// drops only the first match, so an edge added twice leaves one copy behind.
        /// </summary>
        internal void DeleteEdge(Transition edge)
        {
            if (IncomingEdges.Contains(edge))
            {
                IncomingEdges.Remove(edge);
            }
            if (OutgoingEdges.Contains(edge))
            {
                OutgoingEdges.Remove(edge);
            }
        }

        public int IncomingDegree { get { return IncomingEdges.Count; } }
        public int OutgoingDegree { get { return OutgoingEdges.Count; } }

        /// <summary>
        /// A plain auto-property: changes raise no notification, and a new node starts as Visible,
        /// the enum's default.
        /// </summary>
        public Visibility Visibility { get; set; }

        public double CenterX
        {
            get { return Left + 0.5 * Width; }
            // Moves the node and keeps its width: CenterX 200 with Width 100 sets Left to 150,
            // which then clears the box and notifies through the Left setter.
            set { Left = value - 0.5 * Width; }
        }

        public double CenterY
        {
            get { return Top + 0.5 * Height; }
            set { Top = value - 0.5 * Height; }

        }

        /// <summary>
        /// The edge at index is read before RemoveAt, because removing it first would shift the
        /// list and detach the wrong edge from the source. An index out of range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal void DeleteIncoming(int index)
        {
            IncomingEdges[index].Source.OutgoingEdges.Remove(IncomingEdges[index]);
            IncomingEdges.RemoveAt(index);
        }

        /// <summary>
        /// Mirrors DeleteIncoming: it detaches the edge from its target's incoming list, then drops
        /// it from this node's list.
        /// </summary>
        internal void DeleteOutgoing(int index)
        {
            OutgoingEdges[index].Target.IncomingEdges.Remove(OutgoingEdges[index]);
            OutgoingEdges.RemoveAt(index);
        }

        public int GenericInt;
        public int iIndex;
        public double __CenterX;
        public double __CenterY;
        public int GenericCounter;
    }
}
