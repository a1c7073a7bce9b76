using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DependencyAnalysis.DataModel;


namespace DependencyAnalysis
{
   internal static class VerifierUtilities
   {
      /// <summary>
      /// These four predicates test whether a dependency's source lies at or inside the referrer,
      /// compared by Identifier at member, type, namespace or assembly level.
      /// </summary>
      public static bool CompareToType(DependencyDescriptor dependency, IDescriptor referrer)
      {
         return (dependency.Source.ImplementingType.Identifier == referrer.Identifier);
      }
      public static bool CompareToNamespace(DependencyDescriptor dependency, IDescriptor referrer)
      {
         return (dependency.Source.ImplementingType.Submodule.Identifier == referrer.Identifier);
      }
      public static bool CompareToAssembly(DependencyDescriptor dependency, IDescriptor referrer)
      {
         return (dependency.Source.ImplementingType.Submodule.Module.Identifier == referrer.Identifier);
      }
      public static bool CompareToMember(DependencyDescriptor dependency, IDescriptor referrer)
      {
         return (dependency.Source.Identifier == referrer.Identifier);
      }
      /// <summary>
      /// Always throws, even when violations is empty; each violation becomes one line via
      /// string.Format, so format must reference placeholder {0}.
      /// </summary>
      public static void ThrowDependencyException(System.Collections.IEnumerable violations, string format)
      {
         var violationMessage = new StringBuilder();
         foreach (var violation in violations)
            violationMessage.AppendLine(string.Format(format, violation));

         throw new DependencyException(violationMessage.ToString());
      }

      /// <summary>
      /// Adds to exceptionTypes every type key of DependenciesPerType covered by the descriptor:
      /// the type itself, all types in a namespace, or all types in an assembly. Other descriptor
      /// kinds add nothing. The set absorbs repeated additions across calls.
      /// </summary>
      public static void SelectTypes(IDependencyModel model, IDescriptor descriptor, ISet<TypeDescriptor> exceptionTypes)
      {
         if (descriptor is TypeDescriptor type)
         {
            // Only a type that appears as a key in the model is added, and the model's instance is
            // used rather than the descriptor passed in.
            var selectedItem = model.DependenciesPerType
               .Where(x => x.Key.Identifier == type.Identifier)
               .Select(x => x.Key)
               .FirstOrDefault();

            if (selectedItem != null)
            {
               exceptionTypes.Add((TypeDescriptor)selectedItem);
            }
         }
         else if (descriptor is SubmoduleDescriptor namespaceDescriptor)
         {
            // Keys are cast to TypeDescriptor, so every key of DependenciesPerType must be one or
            // this throws InvalidCastException.
            model.DependenciesPerType
               .Where(x => ((TypeDescriptor)x.Key).Submodule.Identifier == namespaceDescriptor.Identifier)
               .Select(x => x.Key)
               .ToList()
               .ForEach(x => exceptionTypes.Add((TypeDescriptor)x));
         }
         else if (descriptor is ModuleDescriptor module)
         {
            model.DependenciesPerType
               .Where(x => ((TypeDescriptor)x.Key).Submodule.Module.Identifier == module.Identifier)
               .Select(x => x.Key)
               .ToList()
               .ForEach(x => exceptionTypes.Add((TypeDescriptor)x));
         }
      }

      /// <summary>
      /// Same as SelectTypes one level down: collects member keys of DependenciesPerMember that
      /// belong to the member, type, namespace or assembly given.
      /// </summary>
      public static void SelectMembers(IDependencyModel model, IDescriptor descriptor, ISet<MemberDescriptor> exceptionTypes)
      {
         if (descriptor is MemberDescriptor member)
         {
            model.DependenciesPerMember
               .Where(x => x.Key.Identifier == member.Identifier)
               .Select(x => x.Key)
               .ToList()
               .ForEach(x => exceptionTypes.Add((MemberDescriptor)x));
         }
         else if (descriptor is TypeDescriptor type)
         {
            model.DependenciesPerMember
               .Where(x => ((MemberDescriptor)x.Key).ImplementingType.Identifier == type.Identifier)
               .Select(x => x.Key)
               .ToList()
               .ForEach(x => exceptionTypes.Add((MemberDescriptor)x));
         }
         else if (descriptor is SubmoduleDescriptor namespaceDescriptor)
         {
            model.DependenciesPerMember
               .Where(x => ((MemberDescriptor)x.Key).ImplementingType.Submodule.Identifier == namespaceDescriptor.Identifier)
               .Select(x => x.Key)
               .ToList()
               .ForEach(x => exceptionTypes.Add((MemberDescriptor)x));
         }
         else if (descriptor is ModuleDescriptor module)
         {
            model.DependenciesPerMember
               .Where(x => ((MemberDescriptor)x.Key).ImplementingType.Submodule.Module.Identifier == module.Identifier)
               .Select(x => x.Key)
               .ToList()
               .ForEach(x => exceptionTypes.Add((MemberDescriptor)x));
         }
      }

      /// <summary>
      /// Returns the distinct assemblies on one side of the given dependencies: sources when
      /// selectSources is true, targets otherwise. An empty input yields an empty set, and the
      /// result is the set itself, so callers see no duplicates.
      /// </summary>
      public static IEnumerable<ModuleDescriptor> AggregateDependenciesToModules(IEnumerable<DependencyDescriptor> dependencies, bool selectSources)
      {
         // Because there are multiple dependencies from the same
         // Assembly to the same type, selecting the Source.Member.Type
         // gives us many duplicate records.  By capturing the type
         // in a HashSet before returning it, we remove the
         // need to worry about the same Member being picked up
         // several times.
         var found = new HashSet<ModuleDescriptor>();
         foreach (var dependency in dependencies)
         {
            var foundItem = selectSources ? dependency.Source.ImplementingType.Submodule.Module : dependency.Target.ImplementingType.Submodule.Module;
            // Contains before Add is redundant for a HashSet but harmless; duplicates are dropped
            // either way, by the descriptor's own equality.
            if (!found.Contains(foundItem))
            {
               found.Add(foundItem);
            }
         }

         return found;
      }
      /// <summary>
      /// Distinct namespaces on the source or target side, deduplicated like the assembly case.
      /// </summary>
      public static IEnumerable<SubmoduleDescriptor> AggregateDependenciesToSubmodules(IEnumerable<DependencyDescriptor> dependencies, bool selectSources)
      {
         // Because there are multiple dependencies from the same
         // Assembly to the same type, selecting the Source.Member.Type
         // gives us many duplicate records.  By capturing the type
         // in a HashSet before returning it, we remove the
         // need to worry about the same Member being picked up
         // several times.
         var found = new HashSet<SubmoduleDescriptor>();
         foreach (var dependency in dependencies)
         {
            var foundItem = selectSources ? dependency.Source.ImplementingType.Submodule : dependency.Target.ImplementingType.Submodule;
            if (!found.Contains(foundItem))
            {
               found.Add(foundItem);
            }
         }

         return found;
      }
      /// <summary>
      /// Distinct implementing types on the chosen side of each dependency.
      /// </summary>
      public static IEnumerable<TypeDescriptor> AggregateDependenciesToTypes(IEnumerable<DependencyDescriptor> dependencies, bool selectSources)
      {
         // Because there are multiple dependencies from the same
         // Assembly to the same type, selecting the Source.Member.Type
         // gives us many duplicate records.  By capturing the type
         // in a HashSet before returning it, we remove the
         // need to worry about the same Member being picked up
         // several times.
         var found = new HashSet<TypeDescriptor>();
         foreach (var dependency in dependencies)
         {
            var foundItem = selectSources ? dependency.Source.ImplementingType : dependency.Target.ImplementingType;
            if (!found.Contains(foundItem))
            {
               found.Add(foundItem);
            }
         }

         return found;
      }
      /// <summary>
      /// Distinct members; the dependency's Source or Target is itself the member.
      /// </summary>
      public static IEnumerable<MemberDescriptor> AggregateDependenciesToMembers(IEnumerable<DependencyDescriptor> dependencies, bool selectSources)
      {
         // Because there are multiple dependencies from the same
         // Assembly to the same type, selecting the Source.Member.Type
         // gives us many duplicate records.  By capturing the type
         // in a HashSet before returning it, we remove the
         // need to worry about the same Member being picked up
         // several times.
         var found = new HashSet<MemberDescriptor>();
         foreach (var dependency in dependencies)
         {
            var foundItem = selectSources ? dependency.Source : dependency.Target;
            if (!found.Contains(foundItem))
            {
               found.Add(foundItem);
            }
         }

         return found;
      }
   }
}
