/*
 * Displays one graph node on a canvas, placing itself at the node's Left and Top when Data is
 * assigned and highlighting the node's edges while the pointer is over it.
 */
using System.Windows;
using System.Windows.Controls;
using telnelor.GeometryWpf;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Views
{
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	public class NodePresenter : PresenterBase
	{

		#region properties and initialization

		public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
			"Data", typeof(INode), typeof(NodePresenter), new PropertyMetadata(null, NodeDataChanged));

		public NodePresenter()
		{
			DefaultStyleKey = typeof(NodePresenter);

		}

		public override IHilbertTreeNode HilbertNode
		{
			get { return Data; }
		}

		public INode Data
		{
			get { return (INode)GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		/// <summary>
		/// Position is copied only when Data changes, so later moves of the node do not reposition
		/// the control through this handler; a null Data parks it at (0,0).
		/// </summary>
		private static void NodeDataChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var view = (NodePresenter)sender;
			if (e.NewValue == null)
			{
				view.SetValue(Canvas.LeftProperty, 0d);
				view.SetValue(Canvas.TopProperty, 0d);
			}
			else
			{
				var node = (INode)e.NewValue;
				view.SetValue(Canvas.LeftProperty, node.Left);
				view.SetValue(Canvas.TopProperty, node.Top);
			}
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == IsMouseOverProperty)
			{
				CoerceMouseOver(Data, IsMouseOver);
			}
		}

		/// <summary>
		/// Sets the same flag on every incoming and outgoing edge, so leaving clears what entering
		/// set; Data must be non-null when the pointer state changes.
		/// </summary>
		private void CoerceMouseOver(INode data, bool isMouseOver)
		{
			foreach (var e in data.IncomingEdges)
			{
				e.IsHighlighted = isMouseOver;

			}
			foreach (var e in data.OutgoingEdges)
			{
				e.IsHighlighted = isMouseOver;

			}
		}

		#endregion
	}
}
