/*
 * Converts a bool binding value to Visible for true, and to Collapsed for false or any non-bool
 * input including null; it works one way only, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Views
{
	public class BooleanToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is bool))
			{
				return Visibility.Collapsed;
			}

			var b = (bool)value;
			return b ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
