/*
 * Turns reflection objects and markup file paths into module, submodule, type, member and
 * dependency descriptors. Each is cached in a static dictionary keyed by a string identifier, so
 * repeated requests return one shared instance until FlushCache empties the caches. A dependency
 * builder resolves its target top-down: the module from the assembly, the submodule from module
 * and namespace, the type from the submodule, then the member. LockCache guards the module,
 * submodule, type and member caches, while DependencyCache is locked on itself.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

#endregion

namespace DependencyAnalysis.DataModel {
    public static class DescriptorBuilder {
        #region Fields

        /// <summary>
        /// Marks a compiler-made closure class nested in a type. ExtractTypeName cuts a name at
        /// this marker, so the closure shares its outer type's identifier.
        /// </summary>
        private const string LinqIdentifier = "+<>c__DisplayClass";
        /// <summary>
        /// Starts the arity suffix of a generic type name, as in "List`1".
        /// </summary>
        private const string GenericIdentifier = "`";

        /// <summary>
        /// Guards AssemblyCache, MemberCache, TypeCache and NamespaceCache. C# locks are re-entrant
        /// for the same thread, so BuildMemberDescriptor can call builders that take it again while
        /// holding it.
        /// </summary>
        private static readonly object LockCache = new object();

        /// <summary>
        /// Keyed by the identifier from CreateAssemblyIdentifier, so assemblies that differ only in
        /// version get separate descriptors.
        /// </summary>
        private static readonly Dictionary<string, ModuleDescriptor> AssemblyCache =
            new Dictionary<string, ModuleDescriptor>();

        /// <summary>
        /// Holds both reflected members, keyed by name plus metadata token, and markup members,
        /// keyed by their full identifier.
        /// </summary>
        private static readonly Dictionary<string, MemberDescriptor> MemberCache =
            new Dictionary<string, MemberDescriptor>();

        /// <summary>
        /// Holds reflected types and markup file types; a closure class maps to the entry of its
        /// outer type.
        /// </summary>
        private static readonly Dictionary<string, TypeDescriptor> TypeCache =
            new Dictionary<string, TypeDescriptor>();

        private static readonly Dictionary<string, SubmoduleDescriptor> NamespaceCache =
            new Dictionary<string, SubmoduleDescriptor>();

        private static readonly Dictionary<string, DependencyDescriptor> DependencyCache =
            new Dictionary<string, DependencyDescriptor>();

        // compare against: http://msdn.microsoft.com/en-us/library/ee191568.aspx
        private static readonly byte[] PublicKeyTokenClr   = new byte[] {183, 122, 92, 86, 25, 52, 224, 137};
        private static readonly byte[] PublicKeyTokenFx    = new byte[] {176, 63, 95, 127, 17, 213, 10, 58};
        private static readonly byte[] PublicKeyTokenWpf = new byte[] {49, 191, 56, 86, 173, 54, 78, 53};

        #endregion

        #region Methods

        /// <summary>
        /// Clears every cache under LockCache, and DependencyCache under its own lock, the one its
        /// writers take.
        /// </summary>
        public static void FlushCache() {
            lock (LockCache) {
                lock (DependencyCache)
                    DependencyCache.Clear();
                AssemblyCache.Clear();
                MemberCache.Clear();
                TypeCache.Clear();
                NamespaceCache.Clear();
            }
        }

        #region BuildModuleDescriptor

        /// <summary>
        /// Returns the cached descriptor for the assembly's name and version, or builds one; Name
        /// and FullName are both the simple assembly name.
        /// </summary>
        public static ModuleDescriptor BuildModuleDescriptor(_Assembly module) {
            lock (LockCache) {
                var identifier = CreateAssemblyIdentifier(module);
                if (AssemblyCache.ContainsKey(identifier))
                    return AssemblyCache[identifier];
                var publicKeyToken = module.GetName().GetPublicKeyToken();
                // The framework flag is true when the assembly's token equals any of the three
                // stored tokens.
                var isPartOfFramework = PublicKeyTokensAreEqual(PublicKeyTokenClr, publicKeyToken) || 
                                        PublicKeyTokensAreEqual(PublicKeyTokenFx, publicKeyToken) || 
                                        PublicKeyTokensAreEqual(PublicKeyTokenWpf, publicKeyToken);
                var descriptor = new ModuleDescriptor {
                    Identifier = identifier,
                    FullName = module.GetName().Name,
                    Name = module.GetName().Name,
                    IsPartOfFramework = isPartOfFramework
                };
                AssemblyCache[identifier] = descriptor;
                return descriptor;
            }
        }

        /// <summary>
        /// True for the same array or for two nulls, false when only one is null; otherwise
        /// compares equal-length arrays byte by byte.
        /// </summary>
        private static bool PublicKeyTokensAreEqual(byte[] token1, byte[] token2) {
            if (token1 == token2) 
                return true;
            if (token1 == null || token2 == null)
                return false;
            return token1.Length == token2.Length && !token1.Where((t, i) => t != token2[i]).Any();
        }

        private static string CreateAssemblyIdentifier(_Assembly module) {
            var name = module.GetName();
            return name.Name + " @ " + name.Version;
        }

        #endregion

        #region BuildSubmoduleDescriptor

        /// <summary>
        /// Dispatches on the runtime kind of member. Anything that is not a method, type or field,
        /// such as a property or a constructor, gets Ignore.
        /// </summary>
        private static NodeVisibility DetermineVisibilityForMember(MemberInfo member) {
            var method = member as _MethodInfo;
            if (method != null)
                return DetermineVisibilityForMember(method);
            var type = member as _Type;
            if (type != null)
                return DetermineVisibilityForMember(type);
            var field = member as FieldInfo;
            return field != null ? DetermineVisibilityForMember(field) : NodeVisibility.Ignore;
        }

        /// <summary>
        /// Assembly and protected-or-internal members both fall through to Internal;
        /// protected-and-internal gets both flags.
        /// </summary>
        private static NodeVisibility DetermineVisibilityForMember(_MethodInfo member) {
            if (member.IsPublic)                   return NodeVisibility.Public;
            if (member.IsPrivate)                  return NodeVisibility.Private;
            if (member.IsFamilyAndAssembly)        return NodeVisibility.Protected | NodeVisibility.Internal;
            if (member.IsFamily)                   return NodeVisibility.Protected;
                                                   return NodeVisibility.Internal;
        }

        /// <summary>
        /// IsPublic is true only for top-level public types and IsNotPublic only for top-level
        /// non-public ones. A nested type that is not private, such as a nested public one,
        /// therefore gets Ignore.
        /// </summary>
        private static NodeVisibility DetermineVisibilityForMember(_Type member) {
            if (member.IsPublic)                   return NodeVisibility.Public;
            if (member.IsNestedPrivate)            return NodeVisibility.Private;
            if (member.IsNotPublic)                return NodeVisibility.Internal;
                                                   return NodeVisibility.Ignore;
        }

        /// <summary>
        /// Same order and results as the method overload.
        /// </summary>
        private static NodeVisibility DetermineVisibilityForMember(FieldInfo member) {
            if (member.IsPublic)                   return NodeVisibility.Public;
            if (member.IsPrivate)                  return NodeVisibility.Private;
            if (member.IsFamilyAndAssembly)        return NodeVisibility.Protected | NodeVisibility.Internal;
            if (member.IsFamily)                   return NodeVisibility.Protected;
                                                   return NodeVisibility.Internal;
        }

        #endregion

        #region BuildNamespaceDescriptor

        /// <summary>
        /// Cached by module identifier plus namespace. A type in the global namespace passes null,
        /// which concatenates as empty, so its identifier ends in " /submodule ".
        /// </summary>
        public static SubmoduleDescriptor BuildSubmoduleDescriptor(ModuleDescriptor moduleDescriptor, string typeNamespace) {

            lock (LockCache) {
                var identifier = moduleDescriptor.Identifier + " /submodule " + typeNamespace;
                if (NamespaceCache.ContainsKey(identifier))
                    return NamespaceCache[identifier];
                var descriptor = new SubmoduleDescriptor {
                    Module = moduleDescriptor, 
                    FullName = typeNamespace, 
                    Name = typeNamespace,
                    Identifier = identifier
                };
                NamespaceCache[identifier] = descriptor;
                return descriptor;
            }

        }

        /// <summary>
        /// Closed generic types become their definition, so List&lt;int&gt; and List&lt;string&gt;
        /// share one descriptor. The identifier names the assembly, not the submodule, so the first
        /// call for a type fixes its Submodule.
        /// </summary>
        internal static TypeDescriptor BuildTypeDescriptor(Type type, SubmoduleDescriptor submoduleDescriptor) {
            if (type.IsGenericType)
                type = type.GetGenericTypeDefinition();
            var assembly = type.Assembly;
            var fullName = ExtractTypeName(type.FullName);
            var typeName = ExtractTypeName(type.Name);
            var identifier = CreateAssemblyIdentifier(assembly) + " /type " + fullName;
            // A closure class resolves to its outer type's identifier. It may create that entry
            // with only FullName, Identifier and Submodule, but it never overwrites Type, Name or
            // the flags; only the outer type itself fills those in.
            var isLinqTypeData = type.FullName.Contains(LinqIdentifier);
            lock (LockCache) {
                TypeDescriptor descriptor;
                if (TypeCache.ContainsKey(identifier)) {
                    descriptor = TypeCache[identifier];
                } else {
                    descriptor = new TypeDescriptor {
                        FullName = fullName,
                        Identifier = identifier,
                        Submodule = submoduleDescriptor,
                    };
                    TypeCache[identifier] = descriptor;
                }
                if (!isLinqTypeData) {
                    descriptor.Type = type;
                    descriptor.Name = typeName;
                    descriptor.Visibility = DetermineVisibilityForMember((_Type) type);
                    descriptor.AbstractionType = DetermineAbstractionType(type);
                    descriptor.IsEnum = type.IsEnum;
                    // This method only sets the generated flag and never clears it.
                    if (type.Name.StartsWith("<"))
                        descriptor.IsGenerated = true;

                }
                return descriptor;
            }
        }

        /// <summary>
        /// Cuts the name at the closure marker, then at the generic marker. Example:
        /// "Ns.Outer+&lt;&gt;c__DisplayClass5" gives "Ns.Outer", and "Ns.Map`2" gives "Ns.Map".
        /// </summary>
        private static string ExtractTypeName(string name) {
            var index = name.IndexOf(LinqIdentifier);
            if (index > -1)
                name = name.Substring(0, index);
            index = name.IndexOf(GenericIdentifier);
            if (index > -1)
                name = name.Substring(0, index);
            return name;
        }

        /// <summary>
        /// Builds a fresh, uncached descriptor with no submodule and Visibility Ignore; unlike the
        /// internal overload, a closure class sets Type and Name here.
        /// </summary>
        public static TypeDescriptor BuildTypeDescriptor(Type type) {
            if (type.IsGenericType)
                type = type.GetGenericTypeDefinition();
            var fullName = ExtractTypeName(type.FullName);
            var typeName = ExtractTypeName(type.Name);
            var descriptor = new TypeDescriptor {
                Type = type,
                FullName = fullName,
                Identifier = CreateAssemblyIdentifier(type.Assembly) + " /type " + fullName,
                Name = typeName,
                Visibility = NodeVisibility.Ignore,
                AbstractionType = DetermineAbstractionType(type),
                IsEnum = type.IsEnum
            };
            return descriptor;
        }

        /// <summary>
        /// Static classes are abstract and sealed in metadata, so that test comes first. Interfaces
        /// are abstract too, so they are checked before the final abstract test.
        /// </summary>
        private static AbstractionType DetermineAbstractionType(Type type) {
            if (type.IsAbstract && type.IsSealed) return AbstractionType.Static;
            if (type.IsInterface) return AbstractionType.Interface;
            return type.IsAbstract ? AbstractionType.Abstract : AbstractionType.Concrete;
        }

        #endregion

        internal static DependencyDescriptor BuildDependencyDescriptorForMember(MemberInfo targetMember, MemberDescriptor memberDescriptor, ReferenceType referenceType) {
            // The identifier uses the reflected type and the member's text, as in "<reference> @
            // <source identifier> -> Ns.Foo.Void Bar(Int32)". Using ReflectedType means a member
            // reached through a derived type is attributed to that type.
            var identifier = referenceType + " @ " + memberDescriptor.Identifier + " -> " + targetMember.ReflectedType + "." + targetMember;
            lock (DependencyCache) {
                if (DependencyCache.ContainsKey(identifier))
                    return DependencyCache[identifier];
            }

            var targetType = targetMember.ReflectedType;
            var namespaceName = targetType.Namespace;
            var targetAssembly = targetType.Assembly;

            // These builders run outside the DependencyCache lock, and each one takes LockCache
            // itself.
            var assemblyDescriptor = BuildModuleDescriptor(targetAssembly);
            var submoduleDescriptor = BuildSubmoduleDescriptor(assemblyDescriptor, namespaceName);
            var typeDescriptor = BuildTypeDescriptor(targetType, submoduleDescriptor);
            var targetMemberDescriptor = BuildMemberDescriptor(targetMember, typeDescriptor, false);

            var dependencyDescriptor = new DependencyDescriptor {
                Source = memberDescriptor,
                ReferenceType = referenceType,
                Target = targetMemberDescriptor,
                Identifier = identifier,
            };

            // Another thread may have cached the same identifier in the meantime; in that case the
            // new descriptor is returned but not cached.
            lock (DependencyCache) {
                if (!DependencyCache.ContainsKey(identifier)) {
                    return DependencyCache[identifier] = dependencyDescriptor;
                }
            }

            return dependencyDescriptor;
        }

        /// <summary>
        /// Same flow as BuildDependencyDescriptorForMember, but the target is the type itself, as a
        /// member descriptor built with justReference.
        /// </summary>
        internal static DependencyDescriptor BuildDependencyDescriptorForTypeReference(Type targetType, MemberDescriptor memberDescriptor, ReferenceType referenceType) {
            var identifier = referenceType + " @ " + memberDescriptor.Identifier + " -> " + targetType.FullName;
            lock (DependencyCache) {
                if (DependencyCache.ContainsKey(identifier))
                    return DependencyCache[identifier];
            }

            var namespaceName = targetType.Namespace;
            var targetAssembly = targetType.Assembly;

            var assemblyDescriptor = BuildModuleDescriptor(targetAssembly);
            var submoduleDescriptor = BuildSubmoduleDescriptor(assemblyDescriptor, namespaceName);
            var typeDescriptor = BuildTypeDescriptor(targetType, submoduleDescriptor);
            var targetMemberDescriptor = BuildMemberDescriptor(targetType, typeDescriptor, true);

            var dependencyDescriptor = new DependencyDescriptor {
                Source = memberDescriptor,
                ReferenceType = referenceType,
                Target = targetMemberDescriptor,
                Identifier = identifier,
            };

            lock (DependencyCache) {
                if (!DependencyCache.ContainsKey(identifier))
                    return DependencyCache[identifier] = dependencyDescriptor;
            }

            return dependencyDescriptor;
        }

        /// <summary>
        /// The implementing type comes from the uncached BuildTypeDescriptor(Type), so it has no
        /// submodule, while the member descriptor itself is cached.
        /// </summary>
        public static MemberDescriptor BuildMemberDescriptor(MemberInfo member) {
            return BuildMemberDescriptor(member, BuildTypeDescriptor(member.ReflectedType), false);
        }

        /// <summary>
        /// The namespace of the type, which names its submodule.
        /// </summary>
        public static string ExtractNamespaceFromType(Type type) {
            return type.Namespace;
        }

        /// <summary>
        /// The cached descriptor of a returned type in its submodule; null for void and for types
        /// without a full name, such as generic parameters.
        /// </summary>
        private static TypeDescriptor BuildReturningTypeDescriptor(Type type) {
            if (type == null || type == typeof(void) || type.FullName == null)
                return null;
            var moduleDescriptor = BuildModuleDescriptor(type.Assembly);
            return BuildTypeDescriptor(type, BuildSubmoduleDescriptor(moduleDescriptor, type.Namespace));
        }

        /// <summary>
        /// Uses two keys. The identifier stored on the descriptor uses the assembly location for
        /// members and the type name twice for references, as in "Ns.Foo /reference Ns.Foo". The
        /// cache key is the name plus the metadata token, so overloads sharing a name stay apart.
        /// It leaves out justReference, so the first call for a key decides what every later call
        /// gets.
        /// </summary>
        internal static MemberDescriptor BuildMemberDescriptor(MemberInfo member, TypeDescriptor typeDescriptor, bool justReference) {
            var memberType = member as Type;
            var memberTypeFullName = memberType != null ? memberType.FullName : typeDescriptor.FullName + "." + member;
            var declaringAssembly = memberType != null ? memberType.Assembly : member.ReflectedType.Assembly;
            var identifier = (justReference ? memberTypeFullName + " /reference " : declaringAssembly.Location + " /member ")
                             + memberTypeFullName;
            lock (LockCache) {
                var cacheIdentifier = (memberType != null ? memberType.FullName : typeDescriptor.FullName + "." + member.Name) + member.MetadataToken;

                if (MemberCache.ContainsKey(cacheIdentifier))
                    return MemberCache[cacheIdentifier];
                var method = member as MethodBase;
                var methodInfo = member as MethodInfo;
                var property = member as PropertyInfo;
                var field = member as FieldInfo;
                // Constructors count as methods because MethodBase covers them, and events count
                // as fields. ReturningType builds further cached descriptors while LockCache is
                // held.
                var descriptor = new MemberDescriptor {
                    ImplementingType = typeDescriptor,
                    FullName = justReference ? typeDescriptor.FullName : memberTypeFullName,
                    Identifier = identifier,
                    Visibility = DetermineVisibilityForMember(member),
                    MemberInfo = member,
                    Name = member.Name,
                    Signature = member.ToString(),
                    MemberType = justReference || memberType != null ? MemberType.TypeReference
                        : method != null ? MemberType.Method
                        : property != null ? MemberType.Property : MemberType.Field,
                    IsStatic = method != null ? method.IsStatic : field != null && field.IsStatic,
                    IsAbstract = method != null && method.IsAbstract,
                    ParameterCount = method != null ? method.GetParameters().Length : 0,
                    ReturningType = BuildReturningTypeDescriptor(methodInfo != null ? methodInfo.ReturnType
                        : property != null ? property.PropertyType : null)
                };
                MemberCache[cacheIdentifier] = descriptor;
                return descriptor;

            }
        }

        /// <summary>
        /// One markup file of a module as a descriptive type, placed in the submodule of its
        /// folder. The identifier ignores case and whether the file is compiled (.baml) or not
        /// (.xaml), so "App.xaml" finds the resource "app.baml".
        /// </summary>
        public static TypeDescriptor BuildXamlTypeDescriptor(ModuleDescriptor moduleDescriptor, string path) {
            // Example: module App with path "Views/Main.baml" gives the file name
            // "views/main.xaml", submodule "App.Views" and Name "main.xaml". A deeper path such as
            // "Views/Sub/Main.baml" keeps its slash, giving submodule "App.Views/Sub".
            var fileName = path.ToLowerInvariant();
            if (fileName.EndsWith(".baml"))
                fileName = fileName.Substring(0, fileName.Length - 5) + ".xaml";
            var identifier = moduleDescriptor.Identifier + " /xaml " + fileName;
            var lastSlashPos = fileName.LastIndexOf('/');
            // The slash position found in the lowered name is applied to the original path, so the
            // submodule keeps the folder's case.
            var submoduleName = moduleDescriptor.Name + (lastSlashPos > -1 ? "." + path.Substring(0, lastSlashPos) : "");
            var submoduleDescriptor = BuildSubmoduleDescriptor(moduleDescriptor, submoduleName);
            lock (LockCache) {
                if (TypeCache.ContainsKey(identifier))
                    return TypeCache[identifier];
                var descriptor = new TypeDescriptor {
                    Identifier = identifier,
                    FullName = fileName,
                    Name = fileName.Substring(lastSlashPos + 1),
                    Submodule = submoduleDescriptor,
                    Visibility = NodeVisibility.Public,
                    AbstractionType = AbstractionType.Descriptive
                };
                TypeCache[identifier] = descriptor;
                return descriptor;
            }
        }

        /// <summary>
        /// A named element of a markup file; the empty name stands for the file itself.
        /// </summary>
        public static MemberDescriptor BuildXamlMemberDescriptor(TypeDescriptor typeDescriptor, string name) {
            // Shares MemberCache with reflected members, keyed by the full identifier, so the same
            // file and name give one instance until the cache is flushed.
            var identifier = typeDescriptor.Identifier + " /member " + name;
            lock (LockCache) {
                if (MemberCache.ContainsKey(identifier))
                    return MemberCache[identifier];
                var descriptor = new MemberDescriptor {
                    ImplementingType = typeDescriptor,
                    Identifier = identifier,
                    FullName = typeDescriptor.FullName + (name.Length > 0 ? "." + name : ""),
                    Name = name,
                    Visibility = NodeVisibility.Public,
                    MemberType = MemberType.Field
                };
                MemberCache[identifier] = descriptor;
                return descriptor;
            }
        }

        /// <summary>
        /// A dependency between two descriptors that are already built.
        /// </summary>
        public static DependencyDescriptor BuildDependencyDescriptor(MemberDescriptor source, MemberDescriptor target, ReferenceType referenceType) {
            // Unlike the other dependency builders, lookup and insert happen under one lock, so
            // calls with equal identifiers return the cached instance.
            var identifier = referenceType + " @ " + source.Identifier + " -> " + target.Identifier;
            lock (DependencyCache) {
                if (!DependencyCache.ContainsKey(identifier))
                    DependencyCache[identifier] = new DependencyDescriptor {
                        Source = source,
                        Target = target,
                        ReferenceType = referenceType,
                        Identifier = identifier
                    };
                return DependencyCache[identifier];
            }
        }

        #endregion
    }
}
