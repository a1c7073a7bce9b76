/*
 * Models a node that holds its own graph of nodes and transitions and sizes itself from that
 * content. Setting IsExpanded or any of the four content or collapsed dimensions recomputes Width
 * and Height through CoerceWidth and CoerceHeight, so the outer box follows the latest values.
 * Arrange works bottom-up: it arranges expanded child graphs first, then runs this level's
 * Arrangement. It then measures the bounding box of the member nodes, stores its size in
 * ContentWidth and ContentHeight, and stores in TopLeftContent an offset that moves the content's
 * top-left corner to the origin.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using telnelor.GraphWpf.Arrangement;

namespace telnelor.GraphWpf.Models
{
    public class SubGraph : Node, IGraph
    {
        private readonly ObservableCollection<INode> _nodes = new ObservableCollection<INode>();
        private readonly ObservableCollection<Transition> _transitions = new ObservableCollection<Transition>();
        private bool _isExpanded;
        private double _contentHeight;
        private double _contentWidth;
        private double _collapsedHeight;
        private double _collapsedWidth;
        private Transform _topLeftContent;
        private Brush _fill;

        public ObservableCollection<INode> Nodes
        {
            get { return _nodes; }
        }

        public ObservableCollection<Transition> Transitions
        {
            get { return _transitions; }
        }

        public IArrangement Arrangement { get; set; }

        /// <summary>
        /// Expanding or collapsing changes both dimensions, so both are recomputed after the field
        /// is stored.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetNotifyingField(ref _isExpanded, value, "IsExpanded");
                CoerceWidth();
                CoerceHeight();
            }
        }

        public double ContentHeight
        {
            get { return _contentHeight; }
            set
            {
                SetNotifyingField(ref _contentHeight, value, "ContentHeight");
                CoerceHeight();
            }
        }

        public double ContentWidth
        {
            get { return _contentWidth; }
            set
            {
                SetNotifyingField(ref _contentWidth, value, "ContentWidth");
                CoerceWidth();
            }
        }

        public double CollapsedHeight
        {
            get { return _collapsedHeight; }
            set
            {
                SetNotifyingField(ref _collapsedHeight, value, "CollapsedHeight");
                CoerceHeight();
            }
        }

        public double CollapsedWidth
        {
            get { return _collapsedWidth; }
            set
            {
                SetNotifyingField(ref _collapsedWidth, value, "CollapsedWidth");
                CoerceWidth();
            }
        }

        public Transform TopLeftContent
        {
            get { return _topLeftContent; }
            set { SetNotifyingField(ref _topLeftContent, value, "TopLeftContent"); }
        }

        public Brush Fill
        {
            get { return _fill; }
            set { SetNotifyingField(ref _fill, value, "Fill"); }
        }

        /// <summary>
        /// Expanded height stacks the collapsed header above the content plus the margin; e.g.
        /// CollapsedHeight 30 and ContentHeight 100 give 150 when expanded and 30 when collapsed.
        /// </summary>
        private void CoerceHeight()
        {
            if (IsExpanded)
            {
                Height = CollapsedHeight + ContentHeight + 20; //20 = vertical margin
            }
            else
            {
                Height = CollapsedHeight;
            }
        }

        /// <summary>
        /// Expanded width is the wider of the header and the content plus margin: CollapsedWidth 80
        /// with ContentWidth 40 stays 80, while ContentWidth 100 gives 120.
        /// </summary>
        private void CoerceWidth()
        {
            if (IsExpanded)
            {
                Width = System.Math.Max(CollapsedWidth, ContentWidth + 20); //20 = horizontal margin
            }
            else
            {
                Width = CollapsedWidth;
            }
        }

        public void Arrange()
        {
            // An empty graph returns here, before content size or offset are touched, so those
            // keep their previous values.
            if (Nodes.Count == 0) return;

            //nodes' layout properties should not be changing while thinknodes is running
            foreach (var node in Nodes.OfType<Node>())
            {
                node.SuppressPropertyChanged = true;
            }
            //if we refresh the graph, remove all transition control points so thinknodes can start from scratch
            foreach (var trans in Transitions)
            {
                trans.ClearControlPoints();
            }

            //Arrange all subgraphs
            foreach (var subgraph in Nodes.OfType<IGraph>())
            {
                if (subgraph.IsExpanded)
                {
                    subgraph.Arrange();
                }
            }

            if (Arrangement != null)
            {
                Arrangement.Arrange();
            }

            //give me a minimum box which completely fits the graph
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            // This loop also ends the suppression started above, for the same Node members, and
            // announces the centre properties once the layout is final. Example: nodes at (10,20)
            // sized 50x30 and at (100,5) sized 40x10 give minX 10, minY 5, maxX 140, maxY 50.
            foreach (var node in Nodes.OfType<Models.Node>())
            {
                //set bounding rectangle for nodes

                minX = System.Math.Min(minX, node.Left);
                minY = System.Math.Min(minY, node.Top);
                maxX = System.Math.Max(maxX, node.Left + node.Width);
                maxY = System.Math.Max(maxY, node.Top + node.Height);

                node.SuppressPropertyChanged = false;
                node.RaisePropertyChanged("CenterX");
                node.RaisePropertyChanged("CenterY");
            }

            // Continuing the example, the content is 130 by 45; Max with 0 covers the case where
            // no member is a Node and the bounds keep their starting extremes.
            ContentWidth = System.Math.Max(maxX - minX, 0);
            ContentHeight = System.Math.Max(maxY - minY, 0);
            // Only reachable when Nodes holds members that are not Node instances, since an empty
            // collection already returned above.
            if (minX == double.MaxValue) //there are no nodes, just an arrangement
            {
                TopLeftContent = System.Windows.Media.Transform.Identity;
            }
            else
            {
                // Shifts the content so its top-left corner lands at the origin; the example gives
                // a translation of (-10, -5).
                TopLeftContent = new TranslateTransform(-minX, -minY);
            }
            CoerceWidth();
            CoerceHeight();
        }

    }
}
