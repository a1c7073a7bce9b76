#region Using Directives

using System.Reflection;

#endregion

namespace DependencyAnalysis.DataModel {
    /// <summary>
    /// Equality and hashing use Identifier only. Two instances with the same identifier are the
    /// same node in the dependency maps.
    /// </summary>
    public class MemberDescriptor : IDescriptor {
        #region Methods

        public override bool Equals(object obj) {
            if (!(obj is MemberDescriptor))
                return false;
            return string.Equals(Identifier, ((MemberDescriptor) obj).Identifier);
        }

        public override int GetHashCode() {
            // A null Identifier hashes like an empty string and is equal only to another null.
            return (Identifier ?? "").GetHashCode();
        }

        public override string ToString() {
            return GetType().Name + ": " + FullName;
        }

        #endregion

        #region Properties (and indexers)

        public string Identifier { get; set; }

        public string FullName { get; set; }

        public string Name { get; set; }

        public TypeDescriptor ImplementingType { get; set; }

        public NodeVisibility Visibility { get; set; }

        public bool IsDefinedByInterface { get; set; }

        public bool IsOverride { get; set; }

        public bool IsGenerated { get; set; }

        public bool IsStatic { get; set; }

        public int ParameterCount { get; set; }

        public int VariableCount { get; set; }

        public Purity Purity { get; set; }

        [System.Runtime.Serialization.IgnoreDataMember]
        public MemberInfo MemberInfo { get; set; }

        public MemberType MemberType { get; set; }

        /// <summary>
        /// The text of the reflected member, e.g. "Void .ctor()" or "Int32 F(Int32 ByRef)".
        /// </summary>
        public string Signature { get; set; }

        public bool IsAbstract { get; set; }

        /// <summary>
        /// The returned type of a method or the type of a property; null for void.
        /// </summary>
        public TypeDescriptor ReturningType { get; set; }

        public IDescriptor Parent {
            get { return ImplementingType; }
        }

        /// <summary>
        /// The identifier without regard to case; the unnamed member of a markup file compares
        /// equal to its file type.
        /// </summary>
        public string ComparableIdentifier {
            get {
                if (string.IsNullOrEmpty(Name) && ImplementingType != null)
                    return ImplementingType.ComparableIdentifier;
                return Identifier == null ? null : Identifier.ToLowerInvariant();
            }
        }

        #endregion
    }
}
