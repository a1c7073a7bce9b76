/*
 * Displays one Transition, set through TransitionData, in a templated control. It switches between
 * the Normal and MouseOver visual states as the pointer enters and leaves.
 */
using System.Windows;
using System.Windows.Controls;

namespace telnelor.GraphWpf
{
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	public class TransitionPresenter : Control
	{
		public static readonly DependencyProperty TransitionDataProperty = DependencyProperty.Register("TransitionData", typeof(Transition), typeof(TransitionPresenter), new PropertyMetadata(null));

		public TransitionPresenter()
        {
            DefaultStyleKey = typeof(TransitionPresenter);
        }

		public Transition TransitionData
		{
			get { return (Transition)this.GetValue(TransitionDataProperty); }
			set { this.SetValue(TransitionDataProperty, value); }
		}

		protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			// Passing true lets the template animate the change between states.
			VisualStateManager.GoToState(this, "MouseOver", true);
		}

		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			VisualStateManager.GoToState(this, "Normal", true);
		}
	}
}
