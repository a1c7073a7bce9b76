using System;
using System.Globalization;
using System.Windows.Data;
using DependencyAnalysis.DataModel;

namespace telnelor.DependencyAnalysis.CommonAddin.Converters
{
	/// <summary>
	/// Converts a hidden graph node to a user friendly name.
	/// </summary>
	public class HiddenNodeToNameConverter : IValueConverter
	{
		/// <summary>
		/// Converts the given hidden node into a user friendly name
		/// </summary>
		/// <param name="value">Expected to be a hidden graph node</param>
		/// <param name="targetType">Not used</param>
		/// <param name="parameter">Not used</param>
		/// <param name="culture">Not used</param>
		/// <returns>A user friendly string that can be used to identify the node</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The first matching type wins, so any more derived descriptor must be tested before
			// its base type.
			var submodule = value as SubmoduleDescriptor;
			if (submodule != null)
			{
				// A null or empty name shows as ".", e.g. an empty name in module Core gives
				// "Submodule: . in Core".
				var path = string.IsNullOrEmpty(submodule.FullName) ? "." : submodule.FullName;
				if (submodule.Module != null)
					return "Submodule: " + path + " in " + submodule.Module.FullName;
				return "Submodule: " + path;
			}

			var module = value as ModuleDescriptor;
			if (module != null)
				return "Module: " + module.FullName;

			var type = value as TypeDescriptor;
			if (type != null)
				return "Type: " + type.FullName;

			var member = value as MemberDescriptor;
			if (member != null)
				return "Member: " + member.FullName;

			// Null or an unknown object yields an empty string, so the bound text stays blank.
			return string.Empty;
		}

		/// <summary>
		/// Not supported
		/// </summary>
		/// <param name="value">Not used</param>
		/// <param name="targetType">Not used</param>
		/// <param name="parameter">Not used</param>
		/// <param name="culture">Not used</param>
		/// <returns>Never returns</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
