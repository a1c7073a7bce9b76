/*
 * Extracts dependencies from compiled assemblies by reflection and stores them in the injected
 * dependency model. Each assembly first has its referenced assemblies loaded from its own
 * directory. Its types are then analyzed in parallel: every declared field and method becomes a
 * member descriptor. Its attributes, parameters, return type, locals and the types, fields and
 * methods its IL touches are added as dependency descriptors. Only after all assemblies are
 * processed are base types and interfaces linked, because those links are looked up among
 * descriptors already in the model. A static AssemblyResolve handler lets the runtime find
 * assemblies loaded this way by full name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using DependencyAnalysis.DataModel;
using System.Threading.Tasks;

namespace DependencyAnalysis {
  public class Analyzer : IAnalyzer {
    /// <summary>
    /// Opcodes whose operand is a type reference; AnalyzeInstruction records such operands as
    /// AccessType dependencies.
    /// </summary>
    private static readonly ICollection<OperationCode> TypeOpCodes = new HashSet<OperationCode> {
      OperationCode.Castclass, OperationCode._Catch, OperationCode.Newarr, OperationCode.Box,
      OperationCode.Unbox, OperationCode.Unbox_Any, OperationCode.Isinst, OperationCode.Initobj, OperationCode.Ldtoken};
    
    /// <summary>
    /// Opcodes whose operand is a method or constructor; together with FieldOpCodes they drive the
    /// AccessMember branch of AnalyzeInstruction.
    /// </summary>
    private static readonly ICollection<OperationCode> MethodOpCodes = new HashSet<OperationCode> {
      OperationCode.Call, OperationCode.Callvirt, OperationCode.Calli, OperationCode.Newobj, OperationCode.Ldvirtftn, OperationCode.Ldftn, OperationCode.Tail_};
    
    /// <summary>
    /// Ldtoken is also in TypeOpCodes: a type token is caught by the type branch first, while a
    /// field or method token falls through to the member branch.
    /// </summary>
    private static readonly ICollection<OperationCode> FieldOpCodes = new HashSet<OperationCode> {
      OperationCode.Ldfld, OperationCode.Ldflda, OperationCode.Ldsfld, OperationCode.Ldsflda, OperationCode.Stfld, OperationCode.Ldftn, OperationCode.Stsfld, OperationCode.Ldtoken};

    private readonly IDependencyModel _dependencyModel;

    /// <summary>
    /// Full names of referenced assemblies already handled by AnalyzeModule, kept for the life of
    /// this instance so repeated BuildDependencies calls do not probe the same references again;
    /// only the sequential assembly loop touches it, so it has no lock.
    /// </summary>
    private readonly HashSet<string> _loadedAssemblies = new HashSet<string>();
    
    /// <summary>
    /// Matched by exact type with Contains, so an attribute class derived from one of these does
    /// not mark code as generated.
    /// </summary>
    private static readonly ISet<Type> GeneratedAttributes = new HashSet<Type> {
       typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), typeof(System.CodeDom.Compiler.GeneratedCodeAttribute) };

    /// <summary>
    /// Both locks guard shared lists written from the Parallel.ForEach in AnalyzeModule.
    /// </summary>
    private readonly object _lockAddNamespace = new object();
    private readonly object _lockAddType = new object();

    /// <summary>
    /// A static constructor runs once per AppDomain, so the handler is registered once no matter
    /// how many Analyzer instances are created.
    /// </summary>
    static Analyzer() {
      AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
    }

    /// <summary>
    /// This analyzers extracts the dependencies from assemblies. A dependency model can be modified continuesly.
    /// This mean that multiple assemblies can be added successively to the dependency model.
    /// </summary>
    /// <param name="model">The dependency model that is used to store the extracted information.</param>
    public Analyzer(IDependencyModel model) {
      _dependencyModel = model;
    }

    /// <summary>
    /// Resolves a requested assembly only if one with exactly the same full name is already loaded,
    /// such as the references AnalyzeModule loads with LoadFrom; returning null lets the normal
    /// load failure happen.
    /// </summary>
    static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args) {
      var domain = (AppDomain)sender;
      foreach (var assembly in domain.GetAssemblies()) {
        if (assembly.FullName == args.Name)
          return assembly;
      }
      return null;
    }

    public void BuildDependencies(IEnumerable<Assembly> assemblies) {
      DescriptorBuilder.FlushCache();
      foreach (var assembly in assemblies)
        if (assembly != null)
          AnalyzeModule(assembly);

      // Inheritance is linked only after every assembly has been analyzed, since AddVariants finds
      // base descriptors among the model's keys; a base type from a later assembly in the list
      // would otherwise be missed.
      AnalyzeInheritance();
    }

    /// <summary>
    /// Walks every type in the model but links only types from analyzed assemblies
    /// (IsPartOfProject), so types from assemblies that were not analyzed gain no inheritance
    /// links.
    /// </summary>
    private void AnalyzeInheritance() {
      foreach (TypeDescriptor typeDescriptor in _dependencyModel.DependenciesPerType.Keys) {
        if (!typeDescriptor.Submodule.Module.IsPartOfProject)
          continue;
        
        var baseType = typeDescriptor.Type.BaseType;
        AddVariants(baseType, typeDescriptor);

        // GetInterfaces returns all interfaces, including those inherited from base types, so a
        // class is linked directly to every interface in its hierarchy, not only the ones it
        // declares.
        var interfaces = typeDescriptor.Type.GetInterfaces();
        foreach (var interfaceType in interfaces) {
          AddVariants(interfaceType, typeDescriptor);
        }
      }
    }

    /// <summary>
    /// Records a two-way link between a type and one base type or interface. Example: for class B :
    /// A where A was also analyzed, A.ImplementingTypes gains B and B.InheritedTypes gains A; if A
    /// is not in the model or not part of the project, nothing is linked.
    /// </summary>
    private void AddVariants(Type baseType, TypeDescriptor typeDescriptor) {
      if (baseType == null) // no base type
        return;

      var baseDescriptor = DescriptorBuilder.BuildTypeDescriptor(baseType);
      // Swaps the freshly built descriptor for the equal instance already stored in the model, so
      // the links land on the object the model holds.
      baseDescriptor = _dependencyModel.DependenciesPerType.Keys.FirstOrDefault(x => x.Equals(baseDescriptor)) as TypeDescriptor;
      if (baseDescriptor == null || !baseDescriptor.Submodule.Module.IsPartOfProject)
        return;

      // The lists start null and are created on the first link.
      if (baseDescriptor.ImplementingTypes == null)
        baseDescriptor.ImplementingTypes = new List<TypeDescriptor>();
      baseDescriptor.ImplementingTypes.Add(typeDescriptor);

      if (typeDescriptor.InheritedTypes == null)
        typeDescriptor.InheritedTypes = new List<TypeDescriptor>();
      typeDescriptor.InheritedTypes.Add(baseDescriptor);
    }

    public void BuildDependencies(IEnumerable<string> assemblyFiles) {
      // ToArray loads every file before analysis starts, so a file that cannot be loaded ends the
      // call before any assembly is analyzed.
      var assemblies = assemblyFiles.Select(Assembly.LoadFile).Where(module => module != null).ToArray();
      BuildDependencies(assemblies);
    }

    private void AnalyzeModule(_Assembly module) {
      //loading referenced assemblies that are not loaded
      var references = module.GetReferencedAssemblies();
      foreach (var name in references) {
        if (!_loadedAssemblies.Contains(name.FullName)) {
          // Looks for name.dll, then name.exe, next to the analyzed assembly, so the
          // AssemblyResolve handler can later return it by full name.
          var dir = Path.GetDirectoryName(module.Location)+ @"\"+name.Name;
          try {
            if (File.Exists(dir+".dll"))
              Assembly.LoadFrom(dir + ".dll");
            else if (File.Exists(dir + ".exe"))
              Assembly.LoadFrom(dir+".exe");
            // The name is recorded even when neither file exists, so it is not probed again; only
            // a load that throws leaves it unrecorded, and that exception is ignored.
            _loadedAssemblies.Add(name.FullName);
          } catch (Exception) {
          }
        }
      }
      

      Type[] moduleTypes;
      try {
        // If any type cannot be loaded, GetTypes throws and the whole assembly is skipped without
        // its descriptor being added to the model.
        moduleTypes = module.GetTypes();
      } catch (Exception) {
        return;
      }
      var assemblyDescriptor = DescriptorBuilder.BuildAssemblyDescriptor(module);
      // Marks the assembly as analyzed; AnalyzeInheritance and AddVariants link only types from
      // such assemblies.
      assemblyDescriptor.IsPartOfProject = true;
      _dependencyModel.Add(assemblyDescriptor);

      // Types are analyzed concurrently, which is why AnalyzeType locks around the shared
      // namespace and type lists.
      Parallel.ForEach(moduleTypes, type => AnalyzeType(type, assemblyDescriptor));
    }
  
    private void AnalyzeType(Type type, ModuleDescriptor moduleDescriptor) {
      MemberInfo[] members;
      try {
        // Only members declared on this type are read; properties and events are reached through
        // their accessor methods, which this call also returns, while nested types and other
        // member kinds are ignored by the loop below.
        members = type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
      } catch (Exception) {
        return;
      }
      
      var namespaceName = type.Namespace;
      var namespaceDescriptor = DescriptorBuilder.BuildSubmoduleDescriptor(moduleDescriptor, namespaceName: namespaceName);
      
      // Types in this namespace are skipped before anything for them enters the model.
      if (namespaceDescriptor.FullName == "XamlGeneratedNamespace")
        return;
        
      // Contains and Add run under one lock, so two threads handling types of the same namespace
      // cannot both add it.
      lock (_lockAddNamespace) {
        if (!moduleDescriptor.Namespaces.Contains(namespaceDescriptor))
          moduleDescriptor.Namespaces.Add(namespaceDescriptor);
      }
      _dependencyModel.Add(namespaceDescriptor);
      var typeDescriptor = DescriptorBuilder.BuildTypeDescriptor(type, namespaceDescriptor);
      _dependencyModel.Add(typeDescriptor);

      lock (_lockAddType) {
        namespaceDescriptor.Types.Add(typeDescriptor);
      }

      AnalyzeAttributes(type, typeDescriptor);

      foreach (MemberInfo member in members) {
        var field = member as FieldInfo;
        if (field != null) 
          AnalyzeField(field, typeDescriptor);
        else {
          var method = member as MethodBase;
          if (method != null) 
            AnalyzeMethod(method, typeDescriptor);
        }
      }
    }

    /// <summary>
    /// Builds a member descriptor, records its attribute, parameter, return-type, local and IL
    /// dependencies, and appends it to the type's members last. If any step in the try block
    /// throws, the member is never appended, though dependencies already added to the model remain.
    /// </summary>
    private void AnalyzeMethod(MethodBase method, TypeDescriptor typeDescriptor) {
      var memberDescriptor = DescriptorBuilder.BuildMemberDescriptor(method, typeDescriptor, returnTypeDescriptor: false);
      memberDescriptor.IsDefinedByInterface = ReflectionUtilities.IsMemberDefinedInInterface(method);
      memberDescriptor.IsGenerated = ReflectionUtilities.IsMemberGenerated(method);
      memberDescriptor.IsOverride = ReflectionUtilities.IsMemberOverride(method);
      memberDescriptor.IsStatic = method.IsStatic;

      IList<Instruction> instructions;
      try {
        // Must run after IsGenerated is assigned above: AnalyzeAttributes can only set it to true,
        // and the earlier assignment would otherwise overwrite that.
        AnalyzeAttributes(method, memberDescriptor);
        AnalyzeParameters(method, memberDescriptor);

        var methodInfo = method as MethodInfo;
        if (methodInfo != null) {
          var returnType = methodInfo.ReturnType;
          // Void and generic-parameter return types such as T add no dependency.
          if (returnType != typeof(void) && !returnType.IsGenericParameter) {
            // Return types are recorded with ReferenceType.Return.
            var returnTypeDescriptor = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(returnType, memberDescriptor, ReferenceType.Return);
            _dependencyModel.Add(returnTypeDescriptor);  
          }
        }

        var cilParser = new CilParser();
        instructions = cilParser.ReadInstructions(method);
        memberDescriptor.VariableCount = cilParser.CurrentVariableCount;
      } catch (Exception) {
        return;
      }
      foreach (var instruction in instructions) 
        AnalyzeInstruction(instruction, memberDescriptor);

      typeDescriptor.Members.Add(memberDescriptor);
    }

    /// <summary>
    /// Classifies one parsed instruction into its dependencies. A _Locals entry records each
    /// local's type as Variable; type opcodes record their operand as AccessType; field and method
    /// opcodes record theirs as AccessMember. Example: ldtoken with a Type operand hits the type
    /// branch and returns, while ldtoken with a FieldInfo operand fails the Type cast and reaches
    /// the member branch.
    /// </summary>
    private void AnalyzeInstruction(Instruction inst, MemberDescriptor memberDescriptor) {
      if (inst.OpCode == OperationCode._Locals) {
        // Only a list operand is handled here; any other operand falls through to the opcode
        // checks below.
        var localVars = inst.Operand as IList<LocalVariableInfo>;
        if (localVars != null) {
          foreach (var localVar in localVars) {
            var localType = localVar.LocalType;
            // A generic-parameter local adds no dependency; later locals are still recorded.
            if (localType.IsGenericParameter)
              continue;

            var localVarDependency = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(localType, memberDescriptor, ReferenceType.Variable);
            _dependencyModel.Add(localVarDependency);
          }
          return;
        }
      }

      if (TypeOpCodes.Contains(inst.OpCode)) {
        var refType = inst.Operand as Type;
        if (refType != null) {
          // A generic-parameter operand returns here, so it never reaches the member branch even
          // though Type is itself a MemberInfo.
          if (refType.IsGenericParameter)
            return;
          var dependencyDescriptor = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(refType, memberDescriptor,  ReferenceType.AccessType);
          _dependencyModel.Add(dependencyDescriptor); 
          return;
        }
      } 
          
      if (FieldOpCodes.Contains(inst.OpCode) || MethodOpCodes.Contains(inst.OpCode)) {
        var refMemberInfo = inst.Operand as MemberInfo;
        if (refMemberInfo != null) {
          var dependencyDescriptor = DescriptorBuilder.BuildDependencyDescriptorForMember(refMemberInfo, memberDescriptor,  ReferenceType.AccessMember);
          _dependencyModel.Add(dependencyDescriptor);
        }
      } 
    }

    /// <summary>
    /// GetCustomAttributes(true) also returns attributes inherited from base members, so those
    /// attribute types are recorded as dependencies of this member too.
    /// </summary>
    private void AnalyzeAttributes(MemberInfo member, MemberDescriptor memberDescriptor) {
      var customAttributes = member.GetCustomAttributes(true);
      foreach (var attribute in customAttributes) {
        var type = attribute.GetType();
        if (GeneratedAttributes.Contains(type))
          memberDescriptor.IsGenerated = true;

        var attributeDependencyDescriptor = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(type, memberDescriptor, ReferenceType.Attribute);
        _dependencyModel.Add(attributeDependencyDescriptor);  
      }
    }

    /// <summary>
    /// For types only the generated flag is set; unlike members, no Attribute dependencies are
    /// recorded.
    /// </summary>
    private void AnalyzeAttributes(Type type, TypeDescriptor typeDescriptor) {
      var customAttributes = type.GetCustomAttributes(true);
      foreach (var attribute in customAttributes) {
        var attributeType = attribute.GetType();
        if (GeneratedAttributes.Contains(attributeType))
          typeDescriptor.IsGenerated = true;
      }
    }

    private void AnalyzeParameters(MethodBase member, MemberDescriptor memberDescriptor) {
      var parameters = member.GetParameters();
      // The count includes generic-parameter parameters even though they add no dependency below.
      // Example: M(T a, int b) gives ParameterCount 2 and a single Parameter dependency, on int.
      memberDescriptor.ParameterCount = parameters.Count();
      foreach (var parameter in parameters) {
        var parameterType = parameter.ParameterType;
        if (parameterType.IsGenericParameter)
          continue;
        var dependencyDescriptor = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(parameterType, memberDescriptor, ReferenceType.Parameter);
        _dependencyModel.Add(dependencyDescriptor);
      }
    }

    private void AnalyzeField(FieldInfo field, TypeDescriptor typeDescriptor) {
      // value__ is the instance field holding an enum's value, and literal fields are constants;
      // neither becomes a member.
      if (field.Name == "value__" || field.IsLiteral)
        return;
      var fieldDescriptor = DescriptorBuilder.BuildMemberDescriptor(field, typeDescriptor, returnTypeDescriptor: false);
      fieldDescriptor.IsStatic = field.IsStatic;
      
      var fieldType = field.FieldType;
      // FullName is null for a type built over generic parameters, such as List<T> inside a
      // generic class; such fields, like those of type T, return before being added to the type's
      // members.
      if (fieldType.IsGenericParameter || fieldType.FullName == null)
        return;
      var dependencyDescriptor = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(fieldType, fieldDescriptor, ReferenceType.Field);
      _dependencyModel.Add(dependencyDescriptor);
      typeDescriptor.Members.Add(fieldDescriptor);
    }
  }
}
