/*
 * Picks the DataTemplate used to draw a node from the node's NodeShape, for use as a binding
 * converter. The seven templates are dependency properties, so they can be set from XAML resources
 * or bindings. Convert reads the Node passed as the binding value, matches its NodeShape against
 * the seven known shapes, and returns the template stored for that shape. The result is null when
 * the value is not a Node, when the shape matches no case, or when the matching template was never
 * set.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace telnelor.GraphWpf
{
    public partial class NodeShapeToTemplateConverter : DependencyObject, IValueConverter
    {
        #region Dependency properties

        /// <summary>
        /// Every template defaults to null until it is assigned, and an unassigned template makes
        /// Convert return null for that shape.
        /// </summary>
        public static readonly DependencyProperty RectangleTemplateProperty =
            DependencyProperty.Register("RectangleTemplate", typeof (DataTemplate), typeof (NodeShapeToTemplateConverter), new PropertyMetadata(null));

        public static readonly DependencyProperty RoundRectTemplateProperty =
            DependencyProperty.Register("RoundRectTemplate", typeof (DataTemplate), typeof (NodeShapeToTemplateConverter), new PropertyMetadata(null));

        public static readonly DependencyProperty CircleTemplateProperty =
            DependencyProperty.Register("CircleTemplate", typeof (DataTemplate), typeof (NodeShapeToTemplateConverter), new PropertyMetadata(null));

        public static readonly DependencyProperty CaretTemplateProperty =
            DependencyProperty.Register("CaretTemplate", typeof (DataTemplate), typeof (NodeShapeToTemplateConverter), new PropertyMetadata(null));

        public static readonly DependencyProperty TrianglePeakUpTemplateProperty =
            DependencyProperty.Register("TrianglePeakUpTemplate", typeof (DataTemplate), typeof (NodeShapeToTemplateConverter), new PropertyMetadata(null));

        public static readonly DependencyProperty TrianglePeakDownTemplateProperty =
            DependencyProperty.Register("TrianglePeakDownTemplate", typeof (DataTemplate), typeof (NodeShapeToTemplateConverter), new PropertyMetadata(null));

        public static readonly DependencyProperty NoneTemplateProperty =
            DependencyProperty.Register("NoneTemplate", typeof (DataTemplate), typeof (NodeShapeToTemplateConverter), new PropertyMetadata(null));

        #endregion 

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

        #region IValueConverter Members

        /// <summary>
        /// targetType, parameter and culture are ignored; the result depends only on the node's
        /// NodeShape and on the templates set at the time of the call.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var node = value as Node;
            // A null value, or any value that is not a Node, converts to null.
            if (node == null)
                return null;

            DataTemplate dataTemplate = null;

            // For example, a node whose NodeShape is Circle returns CircleTemplate. A NodeShape
            // value not listed below leaves dataTemplate null.
            switch (node.NodeShape)
            {
                case NodeShape.Rectangle:
                    dataTemplate = RectangleTemplate;
                    break;
                case NodeShape.RoundRect:
                    dataTemplate = RoundRectTemplate;
                    break;
                case NodeShape.Circle:
                    dataTemplate = CircleTemplate;
                    break;
                case NodeShape.Caret:
                    dataTemplate = CaretTemplate;
                    break;
                case NodeShape.TrianglePeakUp:
                    dataTemplate = TrianglePeakUpTemplate;
                    break;
                case NodeShape.TrianglePeakDown:
                    dataTemplate = TrianglePeakDownTemplate;
                    break;
                case NodeShape.None:
                    dataTemplate = NoneTemplate;
                    break;
            }

            // Templates are read on each call, so replacing one later affects only bindings that
            // convert again.
            return dataTemplate;
        }

        #endregion
    }
}
