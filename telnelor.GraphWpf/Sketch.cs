/*
 * Shows graph nodes and transitions on a zoomable, scrollable canvas and keeps canvas presenters
 * only for items near the visible area. Arrange and Update put every node and transition into a
 * Hilbert tree, and the tree root's bounding region is the extent that every size, range and
 * centring formula uses. Scroll positions are held as values in [-1, 1], turned into offsets, and
 * applied as a translation on top of a stored zoom-and-centring matrix. Each offset change then
 * runs UpdateObjectsInScope, which searches the tree and adds or removes presenters. A nesting
 * counter lets a paired horizontal and vertical scroll trigger one search instead of two.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using telnelor.GeometryWpf;

namespace telnelor.GraphWpf
{
	public class Sketch : Control, IGraph
	{
		/// <summary>
		/// Scroll values use [-1, 1] and are turned into offsets as value * range * zoom, so the
		/// value 0 leaves only the centring transform in place.
		/// </summary>
		private const double ScrollbarMinimum = -1;
		private const double ScrollbarMaximum = 1;

		/// <summary>
		/// The default is 1.0. ZoomIn and ZoomOut multiply or divide by 2^0.25, so four steps
		/// double or halve the zoom.
		/// </summary>
		public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register("ZoomFactor", typeof(double),
			typeof(Sketch), new PropertyMetadata(1.0, ZoomFactorChanged));

		public double ZoomFactor
		{
			get { return (double)this.GetValue(ZoomFactorProperty); }
			set { this.SetValue(ZoomFactorProperty, value); }
		}

		/// <summary>
		/// Does nothing until the template has supplied both the panel and the viewport. It
		/// rebuilds the panel size and base matrix, then reapplies the stored normalised scroll
		/// values with the new zoom.
		/// </summary>
		private static void ZoomFactorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			Sketch sketch = obj as Sketch;
			double zoomFactor = (double)args.NewValue;
			if (sketch._sketchPanel != null && sketch._viewport != null)
			{
				// update size and transform of panel
				sketch.UpdateVisibleArea();

				// update scroll offset
				ComputationalRectangle rectangle = sketch.GetExtent();
				// The scroll value in [-1, 1] maps to an offset of value * range * zoom, so the
				// range is recomputed with the new zoom to keep the same relative position; e.g.
				// extent width 800, viewport 400 at zoom 2, raster 100 gives 0.5 * (800 + 200) -
				// 100 = 400.
				// The raster terms are those of the wheel, scroll bar and centring handlers.
				double horizontalRange = 0.5 * (rectangle.Width + sketch._viewport.ActualWidth / zoomFactor) - sketch.ArrangeRasterY;
				double verticalRange = 0.5 * (rectangle.Height + sketch._viewport.ActualHeight / zoomFactor) - sketch.ArrangeRasterX;

				// The horizontal call runs inside a suppress section so its UpdateObjectsInScope
				// returns at once, and only the vertical call searches the tree, after both
				// offsets are current.
				sketch.EnterSuppressUpdateSection(); // suppress update objects in scope
				sketch.ScrollToHorizontalOffset(sketch._horizontalScrollValue * horizontalRange * zoomFactor);
				sketch.LeaveSuppressUpdateSection();
				sketch.ScrollToVerticalOffset(sketch._verticalScrollValue * verticalRange * zoomFactor);
			}
		}

		public ObservableCollection<Node> Nodes { get { return _nodes; } }
		public ObservableCollection<Transition> Transitions { get { return _transitions; } }

		/// <summary>
		/// The raster values are doubled as layout spacing in Arrange, multiplied by 1.33 as the
		/// margin in the panel size and the scope search, and subtracted from every scroll range.
		/// Both default to 100.
		/// </summary>
		public double ArrangeRasterX
		{
			get { return (double)this.GetValue(ArrangeRasterXProperty); }
			set { this.SetValue(ArrangeRasterXProperty, value); }
		}

		public double ArrangeRasterY
		{
			get { return (double)this.GetValue(ArrangeRasterYProperty); }
			set { this.SetValue(ArrangeRasterYProperty, value); }
		}

		public static readonly DependencyProperty ArrangeRasterXProperty = DependencyProperty.Register("ArrangeRasterX", typeof(double),
			typeof(Sketch), new PropertyMetadata(100.0));

		public static readonly DependencyProperty ArrangeRasterYProperty = DependencyProperty.Register("ArrangeRasterY", typeof(double),
			typeof(Sketch), new PropertyMetadata(100.0));

		public Sketch()
		{
			// Points the control at its theme style, whose template must provide the named parts
			// that OnApplyTemplate looks up.
			DefaultStyleKey = typeof(Sketch);
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// A part that is missing from the template or has the wrong type is left null.
			_viewport = GetTemplateChild("viewport") as Border;
			_sketchPanel = GetTemplateChild("sketchPanel") as Canvas;
			if (_viewport != null)
			{
				_viewport.SizeChanged += _viewport_SizeChanged;
			}

			_horizontalScrollBar = GetTemplateChild("horizontalScrollBar") as ScrollBar;
			_verticalScrollBar = GetTemplateChild("verticalScrollBar") as ScrollBar;
			if (_horizontalScrollBar != null)
			{
				_horizontalScrollBar.Minimum = ScrollbarMinimum;
				_horizontalScrollBar.Maximum = ScrollbarMaximum;
				_horizontalScrollBar.LargeChange = 0.1;
				_horizontalScrollBar.SmallChange = 0.02;
				// Each bar starts from the stored value, so applying a new template keeps the
				// current scroll position.
				_horizontalScrollBar.Value = _horizontalScrollValue;
				_horizontalScrollBar.Scroll += ScrollBarHorizontalScroll;
			}

			if (_verticalScrollBar != null)
			{
				_verticalScrollBar.Minimum = ScrollbarMinimum;
				_verticalScrollBar.Maximum = ScrollbarMaximum;
				_verticalScrollBar.LargeChange = 0.1;
				_verticalScrollBar.SmallChange = 0.02;
				_verticalScrollBar.Value = _verticalScrollValue;
				_verticalScrollBar.Scroll += ScrollBarVerticalScroll;
			}
		}

		/// <summary>
		/// Sizes the panel to the extent plus a margin of 1.33 raster, scaled by zoom, and builds a
		/// matrix that scales by zoom and places the extent centre at (size - margin) / 2. For
		/// example, extent 0..500, raster 100 and zoom 2 give a width of (500 + 133) * 2 = 1266 and
		/// OffsetX = (1266 - 133 - 1000) / 2 = 66.5.
		/// </summary>
		private void UpdateVisibleArea()
		{
			if (_sketchPanel == null)
			{
				return;
			}

			ComputationalRectangle rect = this.GetExtent();
			double safetyMarginX = 1.33 * ArrangeRasterX;
			double safetyMarginY = 1.33 * ArrangeRasterY;

			// update panel size
			double width = _sketchPanel.Width = (rect.Width + safetyMarginX) * ZoomFactor;
			double height = _sketchPanel.Height = (rect.Height + safetyMarginY) * ZoomFactor;

			// update translate transform
			Matrix matrix = new Matrix();

			// scale to zoom factor
			matrix.M11 = ZoomFactor;
			matrix.M22 = ZoomFactor;

			// center nodes in panel
			matrix.OffsetX = (width - safetyMarginX - (rect.L + rect.R) * ZoomFactor) * 0.5;
			matrix.OffsetY = (height - safetyMarginY - (rect.B + rect.T) * ZoomFactor) * 0.5;

			// The unscrolled matrix is kept so that each scroll builds its translation from it
			// afresh instead of adding onto the previous scroll.
			_transformBackup = new MatrixTransform { Matrix = matrix };
			_sketchPanel.RenderTransform = _transformBackup;
		}

		/// <summary>
		/// Sections can nest, and UpdateObjectsInScope returns early while the count is above zero.
		/// Leave clamps the count at 0, so an unmatched Leave cannot drive it negative.
		/// </summary>
		public void EnterSuppressUpdateSection()
		{
			this._skipUpdateObjectsInScopeCount++;
		}

		public void LeaveSuppressUpdateSection()
		{
			this._skipUpdateObjectsInScopeCount = Math.Max(0, this._skipUpdateObjectsInScopeCount - 1);
		}

		/// <summary>
		/// After a resize, the panel is rebuilt and the stored offsets are reapplied. Only the
		/// final vertical call runs the scope search.
		/// </summary>
		private void _viewport_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.EnterSuppressUpdateSection();
			UpdateVisibleArea();
			ScrollToHorizontalOffset(_horizontalOffset);
			this.LeaveSuppressUpdateSection();
			ScrollToVerticalOffset(_verticalOffset);
		}

		/// <summary>
		/// Turns a point into scroll values measured from the extent centre and clamped to [-1, 1],
		/// then moves the bar thumbs and the offsets. For example, extent 0..500, viewport 400,
		/// zoom 1 and raster 100 give range 350, and x = 425 gives (425 - 250) / 350 = 0.5 and an
		/// offset of 175.
		/// </summary>
		internal void CenterTo(double x, double y)
		{
			if (_viewport != null)
			{
				// compute new scroll offset
				ComputationalRectangle rect = GetExtent();
				double horizontalRange = 0.5 * (rect.Width + _viewport.ActualWidth / ZoomFactor) - ArrangeRasterY;
				double verticalRange = 0.5 * (rect.Height + _viewport.ActualHeight / ZoomFactor) - ArrangeRasterX;
				_horizontalScrollValue = Math.Max(ScrollbarMinimum, Math.Min(ScrollbarMaximum, (x - rect.L - 0.5 * rect.Width) / horizontalRange));
				_verticalScrollValue = Math.Max(ScrollbarMinimum, Math.Min(ScrollbarMaximum, (y - rect.T - 0.5 * rect.Height) / verticalRange));

				// update scroll bar thumbs
				if (_horizontalScrollBar != null)
				{
					_horizontalScrollBar.Value = _horizontalScrollValue;
				}
				if (_verticalScrollBar != null)
				{
					_verticalScrollBar.Value = _verticalScrollValue;
				}

				// update scroll offsets
				this.EnterSuppressUpdateSection();
				ScrollToHorizontalOffset(_horizontalScrollValue * horizontalRange * ZoomFactor);
				this.LeaveSuppressUpdateSection();
				ScrollToVerticalOffset(_verticalScrollValue * verticalRange * ZoomFactor);
			}
		}

		/// <summary>
		/// Ctrl zooms around the pointer, Shift scrolls horizontally, and any other wheel use
		/// scrolls vertically. The event is marked handled even when the viewport is hidden, so the
		/// wheel never reaches a parent.
		/// </summary>
		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
		{
			if (_viewport != null && _viewport.IsVisible)
			{
				ComputationalRectangle rectangle = GetExtent();
				if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
				{
					this.ZoomByMouseWheel(e);
				}
				else
				{
					if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
					{
						this.ScrollByMouseWheelHorizontal(e, rectangle);
					}
					else
					{
						this.ScrollByMouseWheelVertical(e, rectangle);
					}
				}
			}
			e.Handled = true;
		}

		private void ScrollByMouseWheelVertical(MouseWheelEventArgs e, ComputationalRectangle extent)
		{
			double range = 0.5 * (extent.Height + _viewport.ActualHeight / ZoomFactor) - ArrangeRasterX;
			// The step is chosen so that step * range * zoom equals 60: each notch moves the
			// offset by 60 whatever the size of Delta, unless clamped at an end.
			double dScrollValue = 60.0 / range / ZoomFactor;
			if(e.Delta > 0)
			{
				if (_verticalScrollValue > ScrollbarMinimum)
				{
					_verticalScrollValue = Math.Max(ScrollbarMinimum, _verticalScrollValue - dScrollValue);
				}
			}
			else if(_verticalScrollValue < ScrollbarMaximum)
			{
				_verticalScrollValue = Math.Min(ScrollbarMaximum, _verticalScrollValue + dScrollValue);
			}
			_verticalScrollBar.Value = _verticalScrollValue;
			ScrollToVerticalOffset(_verticalScrollValue * range * ZoomFactor);
		}

		private void ScrollByMouseWheelHorizontal(MouseWheelEventArgs e, ComputationalRectangle extent)
		{
			double range = 0.5 * (extent.Width + _viewport.ActualWidth / ZoomFactor) - ArrangeRasterY;
			double dScrollValue = 60.0 / range / ZoomFactor;
			// In the horizontal direction the sign is reversed: a negative Delta lowers the value.
			if (e.Delta < 0)
			{
				if (_horizontalScrollValue > ScrollbarMinimum)
				{
					_horizontalScrollValue = Math.Max(ScrollbarMinimum, _horizontalScrollValue - dScrollValue);
				}
			}
			else if (_horizontalScrollValue < ScrollbarMaximum)
			{
				_horizontalScrollValue = Math.Min(ScrollbarMaximum, _horizontalScrollValue + dScrollValue);
			}
			_horizontalScrollBar.Value = _horizontalScrollValue;
			ScrollToHorizontalOffset(_horizontalScrollValue * range * ZoomFactor);
		}

		/// <summary>
		/// Takes the pointer and the viewport centre in the panel's own coordinates before zooming,
		/// scales their distance by old / new zoom, and centres on the pointer minus that distance
		/// so the point under the cursor stays in place. For example, a 100-unit gap becomes about
		/// 84.1 after ZoomIn. A Delta of 0 leaves the zoom unchanged but still recentres.
		/// </summary>
		private void ZoomByMouseWheel(MouseWheelEventArgs e)
		{
			Point ptZoomCenter = e.GetPosition(_sketchPanel);
			Point ptViewCenter = this._sketchPanel.PointFromScreen(_viewport.PointToScreen(new Point(_viewport.ActualWidth * 0.5, _viewport.ActualHeight * 0.5)));
			double dFactorOld = ZoomFactor;
			if (e.Delta < 0)
			{
				this.ZoomOut();
			}
			else if (e.Delta > 0)
			{
				this.ZoomIn();
			}
			double dFactorNew = ZoomFactor;
			Point ptDeltaDistance = new Point((ptZoomCenter.X - ptViewCenter.X) * (dFactorOld / dFactorNew),
				(ptZoomCenter.Y - ptViewCenter.Y) * (dFactorOld / dFactorNew));
			CenterTo(ptZoomCenter.X - ptDeltaDistance.X, ptZoomCenter.Y - ptDeltaDistance.Y);
		}

		public void ZoomIn()
		{
			this.ZoomFactor *= Math.Pow(2, 0.25);
		}

		public void ZoomOut()
		{
			this.ZoomFactor /= Math.Pow(2, 0.25);
		}

		private void ScrollBarVerticalScroll(object sender, ScrollEventArgs e)
		{
			ComputationalRectangle rectangle = GetExtent();
			// The bar's value is stored first, so later zoom, resize and wheel steps start from
			// it.
			_verticalScrollValue = e.NewValue;

			double range = 0.5 * (rectangle.B - rectangle.T + _viewport.ActualHeight / ZoomFactor) - ArrangeRasterX;
			ScrollToVerticalOffset(e.NewValue * range * ZoomFactor);
		}

		private void ScrollBarHorizontalScroll(object sender, ScrollEventArgs e)
		{
			ComputationalRectangle rectangle = GetExtent();
			_horizontalScrollValue = e.NewValue;

			double range = 0.5 * (rectangle.R - rectangle.L + _viewport.ActualWidth / ZoomFactor) - ArrangeRasterY;
			ScrollToHorizontalOffset(e.NewValue * range * ZoomFactor);
		}

		/// <summary>
		/// The offsets are subtracted from the base translation, so a positive offset shifts the
		/// content left or up. Note that the vertical offset is the first argument.
		/// </summary>
		private void ApplyTranslateTranform(double verticalOffset, double horizontalOffset)
		{
			Matrix matrix = _transformBackup.Matrix;
			var newMatrix = new Matrix(matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX - horizontalOffset, matrix.OffsetY - verticalOffset);
			_sketchPanel.RenderTransform = new MatrixTransform { Matrix = newMatrix };
		}

		private void ScrollToVerticalOffset(double p)
		{
			// Both offsets are reapplied on every call because the transform is rebuilt from the
			// base matrix each time.
			_verticalOffset = p;
			this.ApplyTranslateTranform(this._verticalOffset, this._horizontalOffset);
			this.UpdateObjectsInScope();
		}

		private void ScrollToHorizontalOffset(double p)
		{
			_horizontalOffset = p;
			this.ApplyTranslateTranform(this._verticalOffset, this._horizontalOffset);
			this.UpdateObjectsInScope();
		}

		internal ComputationalRectangle GetExtent()
		{
			// An empty tree falls back to a fixed 0..500 box, so an empty sketch still has an
			// extent to size and centre on.
			if (_hilbertTree != null && _hilbertTree.GetRoot() != null)
			{
				return _hilbertTree.GetRoot().BoundingRegion;
			}
			else
			{
				return new ComputationalRectangle(0.0, 0.0, 500.0, 500.0);
			}
		}

		/// <summary>
		/// Does nothing when there are no nodes. Property notifications are paused while nodes
		/// move. A nonzero style runs a shortest-path layered layout with twice the raster as
		/// spacing. Style 0 skips the layout but still re-raises CenterX and CenterY for each node
		/// and rebuilds the view.
		/// </summary>
		public void Arrange(int style)
		{
			if (Nodes.Count == 0)
			{
				return;
			}

			// suppress property change notifications
			foreach (Node node in this._nodes)
			{
				node.SuppressPropertyChanged = true;
			}

			// arrange
			{
				{
					telnelor.GraphWpf.Arrange.LayeredArrangement layered;
					if (style != 0)
					{
						layered = new telnelor.GraphWpf.Arrange.LayeredArrangement() { LayeringStrategy = telnelor.GraphWpf.Arrange.LayeringStrategy.ShortestPath };
						layered.Arrange(this, 2.0 * ArrangeRasterX, 2.0 * ArrangeRasterY, null,
							Nodes.ToList<Node>(), null);
					}

					foreach (Node node in this._nodes)
					{
						node.SuppressPropertyChanged = false;
						node.OnPropertyChanged("CenterX");
						node.OnPropertyChanged("CenterY");
					}
					this.Update();
				}
			}
		}

		/// <summary>
		/// Clears the tree and every presenter, then reinserts all transitions and nodes. It
		/// resizes the panel and centres on the extent, and the unsuppressed vertical scroll in
		/// CenterTo fills the canvas again. It expects the template to have been applied, since the
		/// panel is used directly.
		/// </summary>
		private void Update()
		{
			this._hilbertTree.RemoveAll();
			this._sketchPanel.Children.Clear();

			// insert transitions
			foreach (Transition trans in this._transitions)
			{
				this._hilbertTree.InsertNode(trans);
			}

			// insert nodes, update visible area and center all nodes
			{
				{
					for (int i = 0; i < _nodes.Count; ++i)
					{
						Node node = this._nodes[i];

						// insert node to tree
						this._hilbertTree.InsertNode(node);
					}

					UpdateVisibleArea();
					ComputationalRectangle rect = this.GetExtent();
					this.CenterTo((rect.L + rect.R) * 0.5, (rect.B + rect.T) * 0.5);
				}
			}
		}

		/// <summary>
		/// Builds a rectangle around the viewport in panel units, widened by 1.33 raster / zoom on
		/// each side, and searches the tree for items touching it. Presenters whose data was not
		/// found are removed, walking backwards so that RemoveAt does not shift indices not yet
		/// visited. Newly found nodes are appended, and new transitions are inserted at index 0 so
		/// they draw beneath the nodes.
		/// </summary>
		public void UpdateObjectsInScope()
		{
			if (this._skipUpdateObjectsInScopeCount > 0 || _viewport == null)
			{
				return;
			}
			HilbertTreeNode root = this._hilbertTree.GetRoot();
			if (root == null)
			{
				return;
			}

			// get coordinates of viewport's boundary
			double safetyMarginX = 1.33 * ArrangeRasterX / ZoomFactor;
			double safetyMarginY = 1.33 * ArrangeRasterY / ZoomFactor;
			ComputationalRectangle extent = this.GetExtent();
			// For example, extent 0..500, viewport 400, zoom 1, offset 0 and raster 100 give a
			// margin of 133, x = 250 - 133 - 200 = -83 and width 666, so the search spans
			// -83..583.
			Point lbViewport = new Point(0.5 * (extent.L + extent.R) - safetyMarginX - (0.5 * _viewport.ActualWidth / ZoomFactor - _horizontalOffset),
				0.5 * (extent.B + extent.T) - safetyMarginY - (0.5 * _viewport.ActualHeight / ZoomFactor - _verticalOffset));
			double width = _viewport.ActualWidth / ZoomFactor + 2.0 * safetyMarginX;
			double height = _viewport.ActualHeight / ZoomFactor + 2.0 * safetyMarginY;
			Point rtViewport = new Point(lbViewport.X + width, lbViewport.Y + height);

			// get nodes and transitions inside
			ComputationalShape range = new ComputationalRectangle(lbViewport.X, lbViewport.Y, rtViewport.X, rtViewport.Y);
			HashSet<IHilbertTreeNodeData> found = new HashSet<IHilbertTreeNodeData>();
			HilbertTree.RangeSearch(root, range, found);

			HashSet<IHilbertTreeNodeData> sketchChildren = new HashSet<IHilbertTreeNodeData>();
			var children = _sketchPanel.Children;
			for (int i = children.Count - 1; i > -1; --i)
			{
				UIElement el = children[i];
				if (el is NodePresenter)
				{
					Node node = ((NodePresenter)el).NodeData;
					if (found.Contains(node))
					{
						sketchChildren.Add(node);
					}
					else
					{
						children.RemoveAt(i);
					}
				}
				else if (el is TransitionPresenter)
				{
					Transition trans = ((TransitionPresenter)el).TransitionData;
					if (found.Contains(trans))
					{
						sketchChildren.Add(trans);
					}
					else
					{
						children.RemoveAt(i);
					}
				}
			}
			foreach (IHilbertTreeNodeData data in found)
			{
				if (!sketchChildren.Contains(data))
				{
					if (data is Node)
					{
						children.Add(new NodePresenter { NodeData = (Node)data });
					}
					else if (data is Transition)
					{
						Transition trans = (Transition)data;
						children.Insert(0, new TransitionPresenter { TransitionData = trans });
					}
				}
			}
		}
		/// <summary>
		/// A spatial index of all items; its root region defines the extent.
		/// </summary>
		private readonly HilbertTree _hilbertTree = HilbertTree.BuildTree(null);
		private readonly ObservableCollection<Node> _nodes = new ObservableCollection<Node>();
		private readonly ObservableCollection<Transition> _transitions = new ObservableCollection<Transition>();
		private MatrixTransform _transformBackup = new MatrixTransform();
		private Canvas _sketchPanel;
		private Border _viewport;
		private ScrollBar _horizontalScrollBar;
		private ScrollBar _verticalScrollBar;
		/// <summary>
		/// Normalised scroll positions in [-1, 1], shared by the bars, the wheel and CenterTo.
		/// </summary>
		private double _verticalScrollValue;
		private double _horizontalScrollValue;
		/// <summary>
		/// The offsets last applied to the transform. The resize handler reapplies these as they
		/// are.
		/// </summary>
		private double _verticalOffset;
		private double _horizontalOffset;
		private int _skipUpdateObjectsInScopeCount;
	}
}
