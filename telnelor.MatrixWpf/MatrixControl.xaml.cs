/*
 * A matrix view that places each cell and a header cell per element on a fixed grid, indexes them
 * in a Hilbert tree and keeps presenters on the panel only for cells inside the visible viewport.
 * Scrolling never moves cells: a base transform centres the tree's bounding box, and horizontal
 * and vertical offsets are subtracted from that transform's translation. Scroll bars, the wheel
 * and mouse dragging all work on a value clamped to [-1, 1], which is scaled by the scrollable
 * extent into an offset. Each offset change re-runs the viewport query, and a counter lets a
 * paired horizontal and vertical change run that query once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using telnelor.GeometryWpf;
using telnelor.MatrixWpf.Models;
using System.Windows.Media;

namespace telnelor.MatrixWpf
{
    /// <summary>
    /// Interaction logic for MatrixControl.xaml
    /// </summary>
    public partial class MatrixControl : UserControl
    {
        private const double ScrollbarMinimum = -1;
        private const double ScrollbarMaximum = 1;

        /// <summary>
        /// While above zero, UpdateViewport returns at once; see EnterSuppressUpdate and
        /// LeaveSuppressUpdate.
        /// </summary>
        int _skipUpdateObjectsInScopeCount;
        double _verticalOffset;
        double _horizontalOffset;
        double _verticalScrollValue;
        double _horizontalScrollValue;

        public MatrixControl()
        {
            InitializeComponent();
        }

        public IList<Element> Elements { get { return _elements; } }

        /// <summary>
        /// The cells inside the matrix, each at its row and column of Elements.
        /// </summary>
        public IList<Cell> Cells { get { return _cells; } }

        /// <summary>
        /// Size of one cell in panel co-ordinates.
        /// </summary>
        private const double CellWidth = 80;
        private const double CellHeight = 24;

        readonly IList<Cell> _cells = new List<Cell>();

        /// <summary>
        /// Shows Elements and Cells: a header cell names each row and column, every cell is placed
        /// on the grid and kept in the Hilbert tree, and the view starts over at the centre.
        /// </summary>
        public void Refresh()
        {
            // Header cells go into this copy only, so repeated calls rebuild them and never pile
            // them up in Cells.
            var cells = new List<Cell>(_cells);
            for (var i = 0; i < _elements.Count; i++)
            {
                cells.Add(new Cell { Row = -1, Column = i, Text = _elements[i].Name, Background = Brushes.LightGray });
                cells.Add(new Cell { Row = i, Column = -1, Text = _elements[i].Name, Background = Brushes.LightGray });
            }
            _hilbertTree.RemoveAll();
            foreach (var cell in cells)
            {
                // Column c spans x from (c+1)*80 to (c+2)*80, so the header column -1 lands at
                // 0..80; e.g. Row 2, Column 0 gets L=80, T=72, R=160, B=96.
                cell.Bounds = new ComputationalRectangle((cell.Column + 1) * CellWidth, (cell.Row + 1) * CellHeight,
                    (cell.Column + 2) * CellWidth, (cell.Row + 2) * CellHeight);
                _hilbertTree.InsertNode(cell);
            }
            // Clearing the panel makes UpdateViewport build a fresh presenter for every visible
            // cell instead of keeping ones tied to the replaced tree nodes.
            MatrixPanel.Children.Clear();
            _horizontalOffset = _verticalOffset = _horizontalScrollValue = _verticalScrollValue = 0;
            HorizontalScrollBar.Value = VerticalScrollBar.Value = 0;
            UpdateRenderTransform();
            UpdateViewport();
        }

        /// <summary>
        /// Base transform that centres the bounding box in the viewport; scroll offsets are always
        /// applied on top of it and never folded into it.
        /// </summary>
        MatrixTransform _transformBackup = new MatrixTransform();
        readonly HilbertTree _hilbertTree = HilbertTree.BuildTree(null);
        readonly IList<Element> _elements= new List<Element>();

        void UpdateRenderTransform()
        {
            // Returns while the named panel is not yet set.
            if (MatrixPanel == null)
                return;
            var bounding = GetBoundingBox();
            // The panel fills the viewport, which clips it, so the box centre is shifted to the
            // viewport centre, e.g. L=100, R=300 in a viewport 200 wide gives
            // OffsetX = (200-400)/2 = -100.
            var refW = Viewport.ActualWidth;
            var refH = Viewport.ActualHeight;

            var matrix = new Matrix { M11 = 1, M22 = 1, OffsetX = (refW - (bounding.L + bounding.R)) *0.5, OffsetY = (refH - (bounding.B + bounding.T)) * 0.5 };
            // Kept so ApplyTranslateTranform can add scroll offsets to this centring translation
            // rather than to a previous scroll.
            _transformBackup = new MatrixTransform { Matrix = matrix };
            MatrixPanel.RenderTransform = _transformBackup;
        }

        internal ComputationalRectangle GetBoundingBox()
        {
            if (_hilbertTree != null && _hilbertTree.GetRoot() != null)
                return _hilbertTree.GetRoot().BoundingRegion;

            // With an empty tree the scroll extents and centring use this fixed 500 by 500 box.
            return new ComputationalRectangle(0, 0, 500, 500);
        }

        void EnterSuppressUpdate()
        {
            _skipUpdateObjectsInScopeCount++;
        }

        void LeaveSuppressUpdate()
        {
            // Clamped at zero so an unpaired Leave cannot drive the counter negative and leave
            // updates permanently suppressed.
            _skipUpdateObjectsInScopeCount = Math.Max(0, _skipUpdateObjectsInScopeCount - 1);
        }

        void ScrollToVerticalOffset(double p)
        {
            _verticalOffset = p;
            ApplyTranslateTranform(_verticalOffset, _horizontalOffset);
            UpdateViewport();
        }

        void ScrollToHorizontalOffset(double p)
        {
            _horizontalOffset = p;
            ApplyTranslateTranform(_verticalOffset, _horizontalOffset);
            UpdateViewport();
        }


        private double GetScrollableHeight(ComputationalRectangle boundingArea)
        {
            // Half of box height plus viewport height; e.g. box 240 high in a viewport 360 high
            // gives 300, and at scroll value 1 the centred box (rows 60..300) shifts up 300 so its
            // bottom sits exactly on the viewport top.
            return 0.5 * (boundingArea.B - boundingArea.T + this.Viewport.ActualHeight);
        }

        private double GetScrollableWidth(ComputationalRectangle boundingArea)
        {
            return 0.5 * (boundingArea.R - boundingArea.L+ this.Viewport.ActualWidth);
        }

        void ApplyTranslateTranform(double verticalOffset, double horizontalOffset)
        {
            var originalM = _transformBackup.Matrix;
            // A positive offset moves content left or up, which shows the part of the panel
            // further right or down.
            var transformedMatrix = new Matrix(originalM.M11, originalM.M12, originalM.M21, originalM.M22, originalM.OffsetX - horizontalOffset, originalM.OffsetY - verticalOffset);
            MatrixPanel.RenderTransform = new MatrixTransform { Matrix = transformedMatrix };
        }

        /// <summary>
        /// filter display objects to significant elements within visible viewport.
        /// </summary>
        void UpdateViewport()
        {
            if (_skipUpdateObjectsInScopeCount != 0)
                return;
            if (Viewport == null)
                return;
            var root = _hilbertTree.GetRoot();
            if (root == null)
                return;

            var rootBbx = GetBoundingBox();

            // step 1: create viewport
            var viewportUpperLeft = new Point(0.5*(rootBbx.L + rootBbx.R)- (0.5 * Viewport.ActualWidth - _horizontalOffset), 0.5*(rootBbx.B+rootBbx.T) - (0.5*Viewport.ActualHeight-_verticalOffset));
            var viewportWidth = Viewport.ActualWidth;
            var viewportHeight = Viewport.ActualHeight;
            var viewportLowerRight = new Point(viewportUpperLeft.X + viewportWidth, viewportUpperLeft.Y + viewportHeight);
            ComputationalShape viewportBbx = new ComputationalRectangle(viewportUpperLeft.X, viewportUpperLeft.Y, viewportLowerRight.X, viewportLowerRight.Y);

            // step 2: determine nodes that are in viewport (and thus need to be displayed)
            var regionNodes = new HashSet<IHilbertTreeNode>();
            // Collects into regionNodes the tree nodes that RangeSearch matches against the
            // viewport rectangle.
            HilbertTree.RangeSearch(root, viewportBbx, regionNodes);

            // step3: remove display elements that shall not be displayed anymore and simultaneously mark all those that remain and
            // need to be displayed
            var hasDisplayed = new HashSet<IHilbertTreeNode>();
            var displays = MatrixPanel.Children;
            // Walks backwards so RemoveAt does not shift children not yet visited.
            for (var i = displays.Count - 1; i > -1; i--)
            {
                var x = displays[i];
                // only process those "display" items when they go through the hilbert tree otherwise do not touch them
                if (x is PresenterBase)
                {
                    var hn = ((PresenterBase)x).HilbertNode;

                    // Presenters are matched to tree nodes only through their HilbertNode; one
                    // whose node left the range is dropped.
                    if (!regionNodes.Contains(hn))
                    {
                        displays.RemoveAt(i);
                    }
                    else
                    {
                        hasDisplayed.Add(hn);
                    }
                }
            }

            // step 4: fork regions hasDisplayed (already displayed) and to be displayed (tbdRegions)
            var tbdRegions = new List<IHilbertTreeNode>(regionNodes.Count);
            foreach (var n in regionNodes)
            {
                if (!hasDisplayed.Contains(n))
                    tbdRegions.Add(n);
            }

            // step 5: a presenter for each cell that came into view
            foreach (var n in tbdRegions)
            {
                var cell = n as Cell;
                // Only Cell nodes get presenters; any other node type returned by the search is
                // skipped.
                if (cell == null)
                    continue;
                var presenter = new CellPresenter(cell);
                // The Canvas attached properties position the presenter at the cell's top-left
                // corner in panel co-ordinates.
                Canvas.SetLeft(presenter, cell.Bounds.L);
                Canvas.SetTop(presenter, cell.Bounds.T);
                displays.Add(presenter);
            }
        }

        private void VerticalScrollBarScroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            _verticalScrollValue = e.NewValue;
            // The scroll value is scaled by the extent, e.g. 0.5 with an extent of 300 scrolls 150
            // panel units.
            ScrollToVerticalOffset(_verticalScrollValue * GetScrollableHeight(GetBoundingBox()));
        }

        private void HorizontalScrollBarScroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            _horizontalScrollValue = e.NewValue;
            ScrollToHorizontalOffset(_horizontalScrollValue * GetScrollableWidth(GetBoundingBox()));
        }

        /// <summary>
        /// center on to given model space co-ordinates
        /// </summary>
        void CenterTo(double x, double y)
        {
            if (Viewport != null)
            {
                var boundingArea = GetBoundingBox();
                var scrollableWidth = GetScrollableWidth(boundingArea);
                var scrollableHeight = GetScrollableHeight(boundingArea);

                if (double.IsNaN(scrollableHeight) || double.IsNaN(scrollableWidth))
                    return;

                // The value is the point's distance from the box centre over the extent; e.g. L=0,
                // width 400, viewport 200 gives extent 300, and x=350 gives 0.5, an offset of 150
                // and a visible range 250..450 centred on 350.
                _horizontalScrollValue = Math.Max(ScrollbarMinimum, Math.Min(ScrollbarMaximum, (x - boundingArea.L - 0.5 * boundingArea.Width) / scrollableWidth));
                _verticalScrollValue = Math.Max(ScrollbarMinimum, Math.Min(ScrollbarMaximum, (y - boundingArea.T - 0.5 * boundingArea.Height) / scrollableHeight));

                if (this.HorizontalScrollBar != null)
                {
                    this.HorizontalScrollBar.Value = _horizontalScrollValue;
                }
                if (this.VerticalScrollBar != null)
                {
                    this.VerticalScrollBar.Value = _verticalScrollValue;
                }
                // Suppressing the first scroll means the viewport query runs once, in the vertical
                // scroll, with both new offsets in place.
                EnterSuppressUpdate();
                ScrollToHorizontalOffset(_horizontalScrollValue * scrollableWidth);
                LeaveSuppressUpdate();
                ScrollToVerticalOffset(_verticalScrollValue * scrollableHeight);
            }
        }

        private void ViewportSizeChanged(object sender, SizeChangedEventArgs e)
        {
            EnterSuppressUpdate();
            // The centring translation depends on the viewport size, so it is rebuilt and the
            // existing offsets are reapplied on top of it.
            UpdateRenderTransform();
            ScrollToHorizontalOffset(_horizontalOffset);
            LeaveSuppressUpdate();
            ScrollToVerticalOffset(_verticalOffset);
        }

        #region mouse dragging events

        private void ViewportPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                _moveBarrierCrossed = false;
                _lastMouseDown = e.GetPosition(Viewport);
                // The panel point under the viewport centre, taken through screen co-ordinates so
                // it already includes the current scroll translation.
                _lastMouseDownCenter = MatrixPanel.PointFromScreen(Viewport.PointToScreen(new Point(Viewport.ActualWidth * 0.5, Viewport.ActualHeight * 0.5)));
            }
        }

        bool _moveBarrierCrossed;// is true, if mouse suppose to drag the whole display, not to select (multi choose) items
        Point _lastMouseDown;
        Point _lastMouseDownCenter;

        private void ViewportMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                var viewportMousePos = e.GetPosition(this.Viewport);
                var delta = _lastMouseDown - viewportMousePos;

                // The squared distance must exceed 200, about 14 pixels, before a press turns into
                // a drag.
                if (!_moveBarrierCrossed && (delta.X * delta.X + delta.Y * delta.Y > 200))
                {
                    _moveBarrierCrossed = true;
                }

                if (_moveBarrierCrossed)
                {
                    // delta is press position minus current position, so dragging right moves the
                    // centre left and the content follows the mouse.
                    CenterTo(_lastMouseDownCenter.X + delta.X, _lastMouseDownCenter.Y + delta.Y);
                }

            }
        }

        #endregion

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (Viewport != null && Viewport.IsVisible)
            {
                var boundingArea = GetBoundingBox();

                // Shift or a held left button turns the wheel into horizontal scrolling.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 || Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    ScrollByMouseWheelHorizontal(e, boundingArea);
                }
                else
                {
                    ScrollByMouseWheelVertical(e, boundingArea);
                }
            }
            // Marked handled even when the viewport is hidden, so the wheel never reaches parent
            // elements.
            e.Handled = true;
        }

        void ScrollByMouseWheelVertical(MouseWheelEventArgs e, ComputationalRectangle boundingArea)
        {
            var scrollableHeight = GetScrollableHeight(boundingArea);
            if (double.IsNaN(scrollableHeight))
                return;
            // Each wheel event moves 60 panel units; e.g. an extent of 300 gives a step of 0.2.
            var step = 60 / scrollableHeight;

            // Wheel forward lowers the value and scrolls up; the horizontal method below maps
            // wheel forward to scrolling right instead.
            if (e.Delta > 0)
            {
                if (_verticalScrollValue > ScrollbarMinimum)
                {
                    _verticalScrollValue = Math.Max(ScrollbarMinimum, _verticalScrollValue - step);
                }
            }
            else
            {
                if (_verticalScrollValue < ScrollbarMaximum)
                {
                    _verticalScrollValue = Math.Min(ScrollbarMaximum, _verticalScrollValue + step);
                }
            }

            if (double.IsNaN(_verticalScrollValue))
                return;

            this.VerticalScrollBar.Value = _verticalScrollValue;
            ScrollToVerticalOffset(_verticalScrollValue * scrollableHeight);
        }

        void ScrollByMouseWheelHorizontal(MouseWheelEventArgs e, ComputationalRectangle boundingArea)
        {
            var scrollableWidth = GetScrollableWidth(boundingArea);
            if (double.IsNaN(scrollableWidth))
                return;
            var step = 60 / scrollableWidth;
            if (e.Delta < 0)
            {
                if (_horizontalScrollValue > ScrollbarMinimum)
                {
                    _horizontalScrollValue = Math.Max(ScrollbarMinimum, _horizontalScrollValue - step);
                }
            }
            else
            {
                if (_horizontalScrollValue < ScrollbarMaximum)
                {
                    _horizontalScrollValue = Math.Min(ScrollbarMaximum, _horizontalScrollValue + step);
                }
            }

            if (double.IsNaN(_horizontalScrollValue))
                return;

            this.HorizontalScrollBar.Value = _horizontalScrollValue;
            ScrollToHorizontalOffset(_horizontalScrollValue * scrollableWidth);
        }
    }
}
