/*
 * Bit flags combine into one visibility mask; Ignore is the empty mask.
 */
using System;

namespace DependencyAnalysis.DataModel
{
    [Flags]
    public enum NodeVisibility
    {
        Ignore = 0,
        Private = 1,
        Protected = 2,
        Internal = 4,
        Public = 8
    }
}
