/*
 * Chooses a DataTemplate for a node from its NodeShape value, with one settable template per
 * shape. The class derives from DependencyObject, so each template is a dependency property that
 * can be set or bound from markup. Conversion works one way only; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Views
{
	public class NodeShapeToTemplateConverter : DependencyObject, IValueConverter
	{

		/// <summary>
		/// Every template property defaults to null, so any shape without an assigned template gets
		/// no template.
		/// </summary>
		public static readonly DependencyProperty RectangleTemplateProperty =
			DependencyProperty.Register("RectangleTemplate", typeof(DataTemplate), typeof(NodeShapeToTemplateConverter), new PropertyMetadata(null));

		public static readonly DependencyProperty RoundRectTemplateProperty =
			DependencyProperty.Register("RoundRectTemplate", typeof(DataTemplate), typeof(NodeShapeToTemplateConverter), new PropertyMetadata(null));

		public static readonly DependencyProperty CircleTemplateProperty =
			DependencyProperty.Register("CircleTemplate", typeof(DataTemplate), typeof(NodeShapeToTemplateConverter), new PropertyMetadata(null));

		public static readonly DependencyProperty CaretTemplateProperty =
			DependencyProperty.Register("CaretTemplate", typeof(DataTemplate), typeof(NodeShapeToTemplateConverter), new PropertyMetadata(null));

		public static readonly DependencyProperty TrianglePeakUpTemplateProperty =
			DependencyProperty.Register("TrianglePeakUpTemplate", typeof(DataTemplate), typeof(NodeShapeToTemplateConverter), new PropertyMetadata(null));

		public static readonly DependencyProperty TrianglePeakDownTemplateProperty =
			DependencyProperty.Register("TrianglePeakDownTemplate", typeof(DataTemplate), typeof(NodeShapeToTemplateConverter), new PropertyMetadata(null));

		public static readonly DependencyProperty NoneTemplateProperty =
			DependencyProperty.Register("NoneTemplate", typeof(DataTemplate), typeof(NodeShapeToTemplateConverter), new PropertyMetadata(null));

		public DataTemplate RectangleTemplate
		{
			get { return (DataTemplate)GetValue(RectangleTemplateProperty); }
			set { SetValue(RectangleTemplateProperty, value); }
		}

		public DataTemplate RoundRectTemplate
		{
			get { return (DataTemplate)GetValue(RoundRectTemplateProperty); }
			set { SetValue(RoundRectTemplateProperty, value); }
		}

		public DataTemplate CircleTemplate
		{
			get { return (DataTemplate)GetValue(CircleTemplateProperty); }
			set { SetValue(CircleTemplateProperty, value); }
		}

		public DataTemplate CaretTemplate
		{
			get { return (DataTemplate)GetValue(CaretTemplateProperty); }
			set { SetValue(CaretTemplateProperty, value); }
		}

		public DataTemplate TrianglePeakUpTemplate
		{
			get { return (DataTemplate)GetValue(TrianglePeakUpTemplateProperty); }
			set { SetValue(TrianglePeakUpTemplateProperty, value); }
		}

		public DataTemplate TrianglePeakDownTemplate
		{
			get { return (DataTemplate)GetValue(TrianglePeakDownTemplateProperty); }
			set { SetValue(TrianglePeakDownTemplateProperty, value); }
		}

		public DataTemplate NoneTemplate
		{
			get { return (DataTemplate)GetValue(NoneTemplateProperty); }
			set { SetValue(NoneTemplateProperty, value); }
		}

		/// <summary>
		/// Input that is not an INode, including null, yields null. Otherwise the switch picks the
		/// template that matches node.NodeShape; e.g. a node with NodeShape.Circle gets whatever
		/// CircleTemplate holds at the time of the call.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var node = value as INode;
			if (node == null)
			{
				return null;
			}
			// Stays null for a NodeShape value the switch does not list, so such nodes get no
			// template either.
			DataTemplate tmplt = null;
			switch (node.NodeShape)
			{
				case NodeShape.Rectangle:
					tmplt = RectangleTemplate;
					break;
				case NodeShape.RoundRect:
					tmplt = RoundRectTemplate;
					break;
				case NodeShape.Circle:
					tmplt = CircleTemplate;
					break;
				case NodeShape.Caret:
					tmplt = CaretTemplate;
					break;
				case NodeShape.TrianglePeakUp:
					tmplt = TrianglePeakUpTemplate;
					break;
				case NodeShape.TrianglePeakDown:
					tmplt = TrianglePeakDownTemplate;
					break;
				case NodeShape.None:
					tmplt = NoneTemplate;
					break;
			}
			return tmplt;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
