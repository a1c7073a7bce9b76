/*
 * Displays a subgraph and builds child presenters for its content inside the template panel named
 * sketchPanel: a SubGraphPresenter for each nested subgraph, a NodePresenter for each other Node,
 * and a TransitionPresenter for each transition. The child list is rebuilt when Data changes or
 * the template is applied, and nested subgraph presenters do the same for their own content. While
 * it is attached to a subgraph, it listens to PropertyChanged and re-raises expansion changes as
 * the bubbling SubgraphExpanded event.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using telnelor.GeometryWpf;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Views
{
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	public class SubGraphPresenter : PresenterBase
	{
		/// <summary>
		/// Panel of the template that hosts the presenters of the subgraph's content.
		/// </summary>
		private Canvas _sketchPanel;

		#region routed events

		public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
			"Data", typeof(SubGraph), typeof(SubGraphPresenter), new PropertyMetadata(null, NodeDataChanged));

        public static readonly RoutedEvent SubgraphExpandedEvent = EventManager.RegisterRoutedEvent(
			"SubgraphExpanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SubGraphPresenter));

		public event RoutedEventHandler SubgraphExpanded
		{
			add { AddHandler(SubgraphExpandedEvent, value); }
			remove { RemoveHandler(SubgraphExpandedEvent, value); }
		}

		#endregion

		#region properties and initialization

		public SubGraphPresenter()
		{
			DefaultStyleKey = typeof(SubGraphPresenter);
		}

	    public override IHilbertTreeNode HilbertNode
	    {
	        get { return Data; }
	    }

		public SubGraph Data
		{
			get { return (SubGraph)GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		/// <summary>
		/// Unsubscribes from the old subgraph before subscribing to the new one, so a presenter
		/// never listens to two subgraphs. A null Data parks the control at (0,0), and the rebuild
		/// then only releases the nested presenters.
		/// </summary>
		private static void NodeDataChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var d = (SubGraphPresenter)sender;
			if (e.OldValue != null)
			{
				var sg = (SubGraph)e.OldValue;
				sg.PropertyChanged -= d.SubgraphPropertyChanged;
			}
			if (e.NewValue == null)
			{
				d.SetValue(Canvas.LeftProperty, 0d);
				d.SetValue(Canvas.TopProperty, 0d);
			}
			else
			{
				var sg = (SubGraph)e.NewValue;
				d.SetValue(Canvas.LeftProperty, sg.Left);
				d.SetValue(Canvas.TopProperty, sg.Top);

				sg.PropertyChanged += d.SubgraphPropertyChanged;
			}
			d.CreatePresenters();
		}

		private void SubgraphPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsExpanded")
			{
				// The event is queued on the dispatcher rather than raised inline, so when the
				// change is made on the UI thread it fires after the IsExpanded setter, including
				// its size coercion, has returned.
				Dispatcher.BeginInvoke(() =>
				{
                    RaiseEvent(new RoutedEventArgs { RoutedEvent = SubgraphExpandedEvent, Source = HilbertNode });
				});
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Nested presenters on the old panel are released before the reference is replaced,
			// because afterwards they can no longer be reached.
			ReleaseSubgraphPresenters();
			_sketchPanel = GetTemplateChild("sketchPanel") as Canvas;
			CreatePresenters();
		}

		private void CreatePresenters()
		{
			ReleaseSubgraphPresenters();
			if (_sketchPanel == null || Data == null)
			{
				return;
			}
			var children = _sketchPanel.Children;
			children.Clear();
			foreach (INode n in Data.Nodes)
			{
				// SubGraph is tested first because a SubGraph is also a Node; an INode that is not
				// a Node gets no presenter.
				if (n is SubGraph)
				{
					children.Add(new SubGraphPresenter { Data = (SubGraph)n });
				}
				else if (n is Node)
				{
					children.Add(new NodePresenter { Data = n });
				}
			}

			foreach (var t in Data.Transitions)
			{
				// Inserting at index 0 puts the transitions before all node presenters in the
				// child order, so they render beneath the nodes; it also reverses their relative
				// order.
				children.Insert(0, new TransitionPresenter() { Data = t });
			}

		}

		/// <summary>
		/// The subgraph presenters on the panel, about to be discarded, let go of their subgraphs
		/// and so of their events; theirs do the same in turn.
		/// </summary>
		private void ReleaseSubgraphPresenters()
		{
			if (_sketchPanel == null)
			{
				return;
			}
			// Iterates over a snapshot of the panel's subgraph presenters; the presenters stay on
			// the panel until CreatePresenters clears it.
			foreach (var presenter in _sketchPanel.Children.OfType<SubGraphPresenter>().ToList())
			{
				presenter.Data = null;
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
