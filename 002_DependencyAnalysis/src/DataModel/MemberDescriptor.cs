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

        public MemberInfo MemberInfo { get; set; }

        #endregion
    }
}
