using System;
using System.Linq;

namespace DependencyAnalysis.DataModel
{
    /// <summary>
    /// This enum exists to describe reference types with in the dependency model.
    /// </summary>
    public enum ReferenceType : int
    {
        /// <summary>
        /// Values are implicit, starting at zero in declaration order, so reordering or inserting
        /// members changes stored numbers.
        /// </summary>
        Field,
        Property,
        Parameter,
        Attribute,
        Return,
        Variable,
        /// <summary>
        /// AccessMember and AccessType separate member access from access through a static type.
        /// </summary>
        AccessMember,
        //Added to distinguish access of members through static types
        //from accesses through implementing instances that implicitly cast to static type.
        AccessType,
    }
}
