/*
 * Holds a graph node's geometry, appearance and edges, and raises property change notifications
 * through SetNotifyingField for most values. Its bounding box is built lazily from Left, Top,
 * Width and Height and discarded whenever one of these is set, so range queries against it see the
 * current geometry. Incoming and outgoing transitions are kept in two lists owned by the node,
 * which layout code reads to find neighbors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

using telnelor.GeometryWpf;

namespace telnelor.GraphWpf.Models
{
    public partial class Node
        : NotifyingObject, INode, IHilbertTreeNode
    {
        #region Private fields

        /// <summary>
        /// Cached box; null means it must be rebuilt on the next GetBoundingBox call.
        /// </summary>
        private ComputationalRectangle _boundingBox;

        private double _left;

        private double _top;

        private string _text;

        private Brush _stroke;

        private Brush _highlight = new SolidColorBrush(Colors.Red);

        private Brush _background = new SolidColorBrush(Colors.White);

        private Brush _foreground = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// New nodes are 100 by 100 until they are sized.
        /// </summary>
        private double _width = 100.0;

        private double _height = 100.0;

        private readonly List<Transition> _incomingEdges = new List<Transition>();

        private readonly List<Transition> _outgoingEdges = new List<Transition>();

        private NodeShape _nodeShape;

        private object _dataObject;

        private bool _isHighlighted;

        #endregion

        #region Public Functions

        public ComputationalRectangle GetBoundingBox()
        {
            // Builds the box only when it is missing. The setters for Left, Top, Width and Height
            // null it, and CenterX and CenterY reach it through Left and Top.
            return _boundingBox ?? (_boundingBox = new ComputationalRectangle(
                Left, Top, Left + Width, Top + Height));
        }

        public ShapeOverlapping Contains(ComputationalShape range)
        {
            // Reports how the given range relates to this node's current bounding box.
            return range.Contains(GetBoundingBox());
        }

        internal void DeleteEdge(Transition edge)
        {
            // A self-loop edge sits in both lists and is removed from each; List.Remove drops only
            // the first matching entry.
            if (IncomingEdges.Contains(edge))
            { IncomingEdges.Remove(edge); }
            if (OutgoingEdges.Contains(edge))
            { OutgoingEdges.Remove(edge); }
        }

        public int Category
        {
            // Every node reports category 0.
            get { return 0; }
        }

        #endregion

        #region INode

        public double Left
        {
            get { return _left; }
            set
            {
                this.SetNotifyingField(ref _left, value, "CenterX");
                _boundingBox = null;
            }
        }

        public double Top
        {
            get { return _top; }
            set
            {
                this.SetNotifyingField(ref _top, value, "CenterY");
                _boundingBox = null;
            }
        }

        public string Text
        {
            get { return _text; }
            set { this.SetNotifyingField(ref _text, value, "Text"); }
        }

        public Brush Stroke
        {
            get { return _stroke; }
            set { this.SetNotifyingField(ref _stroke, value, "Stroke"); }
        }

        public Brush Highlight
        {
            get { return _highlight; }
            set { this.SetNotifyingField(ref _highlight, value, "Highlight"); }
        }

        public Brush Background
        {
            get { return _background; }
            set { this.SetNotifyingField(ref _background, value, "Background"); }
        }

        public Brush Foreground
        {
            get { return _foreground; }
            set { this.SetNotifyingField(ref _foreground, value, "Foreground"); }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                this.SetNotifyingField(ref _width, value, "Width");
                _boundingBox = null;
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                this.SetNotifyingField(ref _height, value, "Height");
                _boundingBox = null;
            }
        }

        public Point Center
        {
            // Gives the same values as CenterX and CenterY, but computes them from the fields
            // directly.
            get { return new Point(_left + _width * 0.5, _top + _height * 0.5); }
        }

        public NodeShape NodeShape
        {
            get { return _nodeShape; }
            set { this.SetNotifyingField(ref _nodeShape, value, "NodeShape"); }
        }

        public object DataObject
        {
            get { return _dataObject; }
            set { this.SetNotifyingField(ref _dataObject, value, "DataObject"); }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                // Notifies only on a real change, so setting the same value raises nothing.
                if (value != _isHighlighted)
                {
                    _isHighlighted = value;
                    this.RaisePropertyChanged("IsHighlighted");
                }
            }
        }

        /// <summary>
        /// Plain integer slot for algorithms; the force layout stores the node's index here to map
        /// search results back.
        /// </summary>
        public int GenericMarker { get; set; }

        public double CenterX
        {
            get { return Left + 0.5 * Width; }
            // Setting a center moves the node without resizing it; for example, width 100 and
            // CenterX 250 give Left 200.
            set { Left = value - 0.5 * Width; }
        }

        public double CenterY
        {
            get { return Top + 0.5 * Height; }
            set { Top = value - 0.5 * Height; }
        }

        #endregion

        public List<Transition> IncomingEdges
        {
            // The same list instance is returned each time, so callers add and remove edges on the
            // node's own collection.
            get { return _incomingEdges; }
        }

        public List<Transition> OutgoingEdges
        {
            get { return _outgoingEdges; }
        }

        /// <summary>
        /// Auto-property; setting it raises no notification.
        /// </summary>
        public Visibility Visibility { get; set; }
    }
}
