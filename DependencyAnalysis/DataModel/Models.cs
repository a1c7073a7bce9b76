/*
 * Defines descriptors for the analyzed model whose equality and hash code rest only on Identifier,
 * plus a State that pairs a message with a value. ModuleDescriptor exposes one namespace list
 * under two properties, and DependencyDescriptor links a source member to a target member with a
 * reference kind.
 */
using System;
using System.Collections.Generic;

namespace DependencyAnalysis.DataModel {
  public class State {
    public string Message { get; set; }
    public object Value { get; set; }
  }

  public class ModuleDescriptor : IDescriptor {
    public string Identifier { get; set; }
    public string FullName { get; set; }
    public bool IsPartOfProject { get; set; }
    public bool IsPartOfFramework { get; set; }

    private IList<SubmoduleDescriptor> _namespaces = new List<SubmoduleDescriptor>();
    public IList<SubmoduleDescriptor> Namespaces { get { return _namespaces; } }
    /// <summary>
    /// Submodules and Namespaces share one backing list; assigning Submodules changes what
    /// Namespaces returns.
    /// </summary>
    public IList<SubmoduleDescriptor> Submodules { get { return _namespaces; } set { _namespaces = value; } }
    public string Name { get; set; }
    public IDescriptor Parent { get { return null; } }

    public override bool Equals(object obj) {
      // Static String.Equals treats two null Identifiers as equal, and GetHashCode maps null to
      // the empty string's hash so equal descriptors still hash alike.
      return obj is ModuleDescriptor && String.Equals(Identifier, ((ModuleDescriptor)obj).Identifier);
    }
    public override int GetHashCode() {
      return (Identifier ?? "").GetHashCode();
    }

    public override string ToString() {
      return GetType().Name + ": " + FullName;
    }
  }

  public class DependencyDescriptor : IDescriptor {
    public string Identifier { get; set; }
    /// <summary>
    /// Identifier doubles as FullName, so equal descriptors also share a full name.
    /// </summary>
    public string FullName { get { return Identifier; } }
    public MemberDescriptor Target { get; set; }
    public MemberDescriptor Source { get; set; }
    public ReferenceType ReferenceType { get; set; }
    public IDescriptor Parent { get { return null; } }

    public override bool Equals(object obj) {
      return obj is DependencyDescriptor && String.Equals(Identifier, ((DependencyDescriptor)obj).Identifier);
    }
    public override int GetHashCode() {
      return (Identifier ?? "").GetHashCode();
    }

    public override string ToString() {
      // Source and Target are rendered with their own ToString, and a null one shows as empty
      // text.
      return GetType().Name + ": " + Source + " -> " + Target;
    }
  }
}
