/*
 * A WPF control that shows one Node on a Canvas and declares Normal and MouseOver visual states
 * for its template. Assigning NodeData copies the node's Left and Top into the Canvas attached
 * properties. The preview mouse handlers swallow the original down, up and double-click events and
 * raise replacements whose Source is the Node, so handlers higher in the tree receive the node
 * rather than the visual. Mouse enter and leave switch between the two visual states.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace telnelor.GraphWpf
{
    /// <summary>
    /// These attributes declare the two states that the control template is expected to supply;
    /// OnMouseEnter and OnMouseLeave switch between them.
    /// </summary>
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    public class NodePresenter : Control
    {
        public static readonly DependencyProperty NodeDataProperty
            = DependencyProperty.Register("NodeData", typeof (Node), typeof (NodePresenter),
                                          new PropertyMetadata(null, NodeDataChanged));

        public Node NodeData
        {
            get { return (Node) GetValue(NodeDataProperty); }
            set { SetValue(NodeDataProperty, value); }
        }

        public NodePresenter()
        {
            // Makes the control look up the theme style keyed by NodePresenter rather than the one
            // for Control.
            DefaultStyleKey = typeof (NodePresenter);
        }

        /// <summary>
        /// The Canvas position is copied once, when NodeData is assigned; later Left or Top changes
        /// on the same node do not pass through here. Clearing NodeData puts the control at 0, 0.
        /// </summary>
        private static void NodeDataChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var nodePresenter = (NodePresenter) sender;
            if (e.NewValue == null)
            {
                nodePresenter.SetValue(Canvas.LeftProperty, 0.0);
                nodePresenter.SetValue(Canvas.TopProperty, 0.0);
            }
            else
            {
                var node = (Node) e.NewValue;
                nodePresenter.SetValue(Canvas.LeftProperty, node.Left);
                nodePresenter.SetValue(Canvas.TopProperty, node.Top);
            }
        }

        /// <summary>
        /// Marking the preview event handled also marks its paired bubbling event, so ordinary
        /// handlers never see the original. A fresh event is raised from this control with the Node
        /// as Source instead.
        /// </summary>
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            e.Handled = true;
            base.OnPreviewMouseDoubleClick(e);
            var args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton)
                           {RoutedEvent = MouseDoubleClickEvent, Source = NodeData};
            RaiseEvent(args);
        }

        /// <summary>
        /// Makes the same substitution as the double-click handler, this time for MouseDown.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
            base.OnPreviewMouseDown(e);
            var args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton)
                           {RoutedEvent = MouseDownEvent, Source = NodeData};
            RaiseEvent(args);
        }

        /// <summary>
        /// Makes the same substitution again, for MouseUp.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
            base.OnPreviewMouseUp(e);
            var args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton)
                           {RoutedEvent = MouseUpEvent, Source = NodeData};
            RaiseEvent(args);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Passing true plays any transitions that the template defines between the states.
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VisualStateManager.GoToState(this, "Normal", true);
        }
    }
}
