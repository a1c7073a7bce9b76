/*
 * Base control for graph elements that turns raw mouse presses into three bubbling routed events
 * whose Source is the model object each subclass returns from HilbertNode. A press that arrives
 * within the system double-click time after an earlier press raises InputDouble instead of
 * InputDown. Mouse enter and leave switch between the MouseOver and Normal visual states.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telnelor.GeometryWpf;

namespace telnelor.GraphWpf.Views
{
	/// <summary>
	/// Base class for elements on the screen.
	/// </summary>
	public abstract class PresenterBase : Control
	{
		public static readonly RoutedEvent InputDownEvent = EventManager.RegisterRoutedEvent(
			"InputDown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PresenterBase));
		public static readonly RoutedEvent InputUpEvent = EventManager.RegisterRoutedEvent(
			"InputUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PresenterBase));
		public static readonly RoutedEvent InputDoubleEvent = EventManager.RegisterRoutedEvent(
			"InputDouble", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PresenterBase));

		/// <summary>
		/// Deadline before which the next press counts as the second half of a double click.
		/// </summary>
		private DateTime _doubleClickTimeout;

		protected PresenterBase()
		{
			MouseDown += OnMouseDown;
			MouseUp += OnMouseUp;
		}

		public event RoutedEventHandler InputDown
		{
			add { AddHandler(InputDownEvent, value); }
			remove { RemoveHandler(InputDownEvent, value); }
		}

		public event RoutedEventHandler InputUp
		{
			add { AddHandler(InputUpEvent, value); }
			remove { RemoveHandler(InputUpEvent, value); }
		}

		public event RoutedEventHandler InputDouble
		{
			add { AddHandler(InputDoubleEvent, value); }
			remove { RemoveHandler(InputDoubleEvent, value); }
		}

		public abstract IHilbertTreeNode HilbertNode { get; }

		#region event handling

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			VisualStateManager.GoToState(this, "MouseOver", true);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			VisualStateManager.GoToState(this, "Normal", true);
		}

		/// <summary>
		/// Timeline with a 500 ms double-click time: a press at 0 raises InputDown and sets the
		/// deadline to 500; a press at 300 raises InputDouble and pulls the deadline back to 300; a
		/// press at 450 is past it, so it raises InputDown again with a deadline of 950.
		/// </summary>
		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			var ev = new RoutedEventArgs
			{
				RoutedEvent = InputDownEvent,
				Source = HilbertNode,
			};

			if (_doubleClickTimeout > DateTime.Now)
			{
				//this might cause problems if the Triple events correspond to two pairs of double-clicks
				ev.RoutedEvent = InputDoubleEvent;
				_doubleClickTimeout = DateTime.Now;
			}
			else
			{
				_doubleClickTimeout = DateTime.Now.AddMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime);
			}

			RaiseEvent(ev);
			// Marking the routed event handled also marks the mouse event handled, so the mouse
			// event stops bubbling further.
			if (ev.Handled)
				e.Handled = true;
		}

		private void OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			var ev = new RoutedEventArgs
			{
				RoutedEvent = InputUpEvent,
				Source = HilbertNode
			};

			RaiseEvent(ev);
			if (ev.Handled)
				e.Handled = true;
		}

		#endregion
	}
}
