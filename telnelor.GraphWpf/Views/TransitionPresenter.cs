/*
 * Displays one transition and, while the pointer is over it, highlights the transition's source
 * and target nodes.
 */
using System.Windows;
using System.Windows.Controls;
using telnelor.GeometryWpf;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Views
{
	/// <summary>
	/// Presenter for a transition.
	/// </summary>
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	public class TransitionPresenter : PresenterBase
	{

		public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
			"Data", typeof(Transition), typeof(TransitionPresenter), new PropertyMetadata(null));

		public TransitionPresenter()
		{
			DefaultStyleKey = typeof(TransitionPresenter);
		}

        public override IHilbertTreeNode HilbertNode
        {
            get { return Data; }
        }

		public Transition Data
		{
			get { return (Transition)GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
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
		/// Data must be non-null and both endpoints must already be set through SetConnection,
		/// since neither is checked; leaving clears the flag on the same two nodes.
		/// </summary>
		private void CoerceMouseOver(Transition data, bool isMouseOver)
		{
		    data.Source.IsHighlighted = isMouseOver;
		    data.Target.IsHighlighted = isMouseOver;
		}
	}
}
