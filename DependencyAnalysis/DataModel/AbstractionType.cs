using System;

namespace DependencyAnalysis.DataModel
{
    /// <summary>
    /// Each value is a distinct bit, so several classifications can be combined and tested with a
    /// bitwise mask.
    /// </summary>
    [Flags]
    public enum AbstractionType
    {
        Static = 1,
        Concrete = 2,
        Interface = 4,
        Abstract = 8,
        /// <summary>
        /// Markup (XAML) files, which describe rather than compute.
        /// </summary>
        Descriptive = 16
    }
}
