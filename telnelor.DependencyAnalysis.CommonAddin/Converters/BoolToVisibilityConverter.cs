using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace telnelor.DependencyAnalysis.CommonAddin.Converters
{
	/// <summary>
	/// Converter to convert a bool into a <see cref="Visibility"/> object.
	/// </summary>
	public class BoolToVisibilityConverter : IValueConverter
	{
		/// <summary>
		/// Converts a bool into a <see cref="Visibility"/> object.
		/// </summary>
		/// <param name="value">The value is expected to be a bool type, 
		/// any other type returns <see cref="Visibility"/>.Collapsed</param>
		/// <param name="targetType">Not used.</param>
		/// <param name="parameter">Not used.</param>
		/// <param name="culture">Not used.</param>
		/// <returns><see cref="Visibility"/>.Visible if true, 
		/// otherwise <see cref="Visibility"/>.Collapsed</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The type check must stay before the cast, so null or a non-bool value, such as an
			// unset binding, yields Collapsed instead of throwing.
			if (value is bool && (bool)value)
			{
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}

		/// <summary>
		/// Converting back is not supported.
		/// </summary>
		/// <param name="value">Not used.</param>
		/// <param name="targetType">Not used.</param>
		/// <param name="parameter">Not used.</param>
		/// <param name="culture">Not used.</param>
		/// <returns>Never returns.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Bindings using this converter must be one-way, since a two-way binding would reach
			// this on every write back.
			throw new NotSupportedException();
		}
	}
}
