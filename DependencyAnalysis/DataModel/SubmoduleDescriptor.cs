/*
 * Describes one submodule of a module, built from a namespace or a markup folder, with equality
 * and hash resting on Identifier alone. Its Types list starts empty and can be filled or replaced
 * by callers.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace DependencyAnalysis.DataModel {
    public class SubmoduleDescriptor : IDescriptor {
        #region Fields

        private IList<TypeDescriptor> _types = new List<TypeDescriptor>();

        #endregion

        #region Methods

        /// <summary>
        /// Two submodules with a null Identifier compare equal, and both hash as the empty string,
        /// which keeps equality and hash consistent.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is SubmoduleDescriptor))
                return false;
            return string.Equals(Identifier, ((SubmoduleDescriptor) obj).Identifier);
        }

        public override int GetHashCode() {
            return (Identifier ?? "").GetHashCode();
        }

        public override string ToString() {
            return GetType().Name + ": " + FullName;
        }

        #endregion

        #region Properties (and indexers)

        public string Identifier { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }

        public ModuleDescriptor Module { get; set; }

        public IDescriptor Parent {
            get { return Module; }
        }

        /// <summary>
        /// The setter replaces the list object itself rather than its content.
        /// </summary>
        public IList<TypeDescriptor> Types {
            get { return _types; }
            set { _types = value; }
        }

        #endregion
    }
}
