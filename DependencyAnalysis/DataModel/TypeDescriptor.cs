using System;
using System.Collections.Generic;

namespace DependencyAnalysis.DataModel
{
    /// <summary>
    /// Identity rests on Identifier alone, so two descriptors with different names or members can
    /// still compare equal.
    /// </summary>
    public class TypeDescriptor : IDescriptor
    {
        private IList<MemberDescriptor> _members = new List<MemberDescriptor>();

        public string Identifier { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public SubmoduleDescriptor Submodule { get; set; }
        public NodeVisibility Visibility { get; set; }
        public AbstractionType AbstractionType { get; set; }
        public IList<TypeDescriptor> ImplementingTypes { get; set; }
        public IList<TypeDescriptor> InheritedTypes { get; set; }
        public IList<MemberDescriptor> Members { get { return _members; } set { _members = value; } }
        public bool IsGenerated { get; set; }
        [System.Runtime.Serialization.IgnoreDataMember]
        public System.Type Type { get; set; }
        public bool IsDataObject { get; set; }
        public bool IsEnum { get; set; }
        /// <summary>
        /// The length of the chain of base classes, taken from the reflected type when it is
        /// analysed, so a model read back without its types keeps it.
        /// </summary>
        public int DepthOfInheritance { get; set; }
        public IDescriptor Parent { get { return Submodule; } }
        /// <summary>
        /// The identifier without regard to case, as markup files are looked up.
        /// </summary>
        public string ComparableIdentifier { get { return Identifier == null ? null : Identifier.ToLowerInvariant(); } }
        /// <summary>
        /// A subclass instance with the same Identifier also compares equal, because the check uses
        /// "is".
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TypeDescriptor)) return false;
            return String.Equals(Identifier, ((TypeDescriptor)obj).Identifier);
        }
        public override int GetHashCode()
        {
            // A null Identifier hashes like an empty string, which keeps hashing consistent with
            // Equals, where two null identifiers count as equal.
            return (Identifier ?? "").GetHashCode();
        }
        public override string ToString()
        {
            return GetType().Name + ": " + FullName;
        }
    }
}
