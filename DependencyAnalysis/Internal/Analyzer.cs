/*
 * Builds a dependency model by reflecting over assemblies. Each module's types are analysed in
 * parallel. Every namespace, type, field and method becomes a descriptor in the model, together
 * with dependency descriptors for the types and members it references. Method bodies are parsed
 * into CIL instructions, whose operands are replaced by model descriptors before they are stored
 * in the model's instruction cache. After all modules, XAML markup is analysed when WPF can be
 * loaded. A last pass links each type to the base type and interfaces already in the model and
 * records its inheritance depth.
 */
namespace DependencyAnalysis.Internal
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    using DependencyAnalysis.DataModel;

    /// <summary>
    /// Builds a dependency model from a list of assemblies.
    /// <see cref="IDependencyModel"/>.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Analyzer classes generally need to be highly coupled")]
    public class Analyzer : IAnalyzer
    {
        private readonly IDependencyModel _dependencyModel;
        /// <summary>
        /// Full names of referenced assemblies already tried by this instance, so each referenced
        /// assembly is loaded at most once across all analysed modules.
        /// </summary>
        private readonly HashSet<string> _loadedAssemblies = new HashSet<string>();

        /// <summary>
        /// These locks guard the namespace and type lists, which parallel AnalyzeType calls for the
        /// same module can add to at the same time.
        /// </summary>
        private readonly object _lockAddNamespace = new object();
        private readonly object _lockAddType = new object();

        /// <summary>
        /// Maps argument-load opcodes to the raw IL argument slot. For an instance method, slot 0
        /// is the instance itself, so LoadInstructions subtracts one to reach the parameter list.
        /// Ldarg and Ldarga read the slot from their operand.
        /// </summary>
        private static readonly IDictionary<OperationCode, Func<Instruction, int>> ArgumentOpcodeToIndex = new Dictionary<OperationCode, Func<Instruction, int>>()
            {
                { OperationCode.Ldarg_0, x => 0 },
                { OperationCode.Ldarg_1, x => 1 },
                { OperationCode.Ldarg_2, x => 2 },
                { OperationCode.Ldarg_3, x => 3 },
                { OperationCode.Ldarg, x => (int)(ulong)x.OperandNonSerialized },
                { OperationCode.Ldarga, x => (int)(ulong)x.OperandNonSerialized }
            };

        /// <summary>
        /// Matched by exact type through HashSet.Contains, so attribute classes derived from these
        /// two do not mark a member as generated.
        /// </summary>
        private static readonly ISet<Type> GeneratedAttributes = new HashSet<Type>()
        {
                typeof(CompilerGeneratedAttribute),
                typeof(GeneratedCodeAttribute)
        };

        static Analyzer()
        {
            // The handler is registered once per AppDomain. Assemblies loaded with LoadFile or
            // LoadFrom can then satisfy later resolution requests by exact full name.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Analyzer"/> class.
        /// </summary>
        /// <param name="model">The dependency model.</param>
        public Analyzer(IDependencyModel model)
        {
            this._dependencyModel = model;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Sender will not be null")]
        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var domain = (AppDomain)sender;

            // Returns only an assembly already loaded into the domain whose full name matches
            // exactly. Otherwise it returns null, and resolution fails as usual.
            foreach (var assembly in domain.GetAssemblies())
            {
                if (assembly.FullName == args.Name)
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the dependency model.
        /// </summary>
        /// <param name="assemblies">The assemblies.</param>
        public void BuildDependencies(IEnumerable<Assembly> assemblies)
        {
            // The descriptor cache is cleared first, so descriptors from a previous build are not
            // reused for this model.
            DescriptorBuilder.FlushCache();

            // An array is used as it is, and any other sequence is enumerated once, because it is
            // walked here and again by AnalyzeXaml.
            Assembly[] assemblyArray = (assemblies as Assembly[]) ?? assemblies.ToArray();
            foreach (var module in assemblyArray)
            {
                if (module != null)
                {
                    this.AnalyzeModule(module);
                }
            }

            try
            {
                this.AnalyzeXaml(assemblyArray);
            }
            catch (TypeLoadException)
            {
                // WPF cannot be loaded here (as under Mono), so markup is not analysed.
            }

            // Inheritance is linked last, because AddVariants only connects types whose
            // descriptors are already keys in the model after every module has been analysed.
            this.AnalyzeInheritance();
        }

        /// <summary>
        /// Kept apart from BuildDependencies, so a runtime without WPF fails only here, when the
        /// XAML analyzer's type is loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeXaml(Assembly[] assemblies)
        {
            new XamlAnalyzer() { Model = this._dependencyModel }.Analyze(assemblies);
        }

        private void AnalyzeInheritance()
        {
            // GetInterfaces also returns interfaces inherited from base types, so a type is linked
            // to all of them and not only to the ones it declares.
            foreach (TypeDescriptor type in this._dependencyModel.DependenciesPerType.Keys)
            {
                var curType = type.Type;

                if (curType != null)
                {
                    var depth = 0;
                    // Counts the steps up the BaseType chain. A class deriving directly from
                    // object gets 1 (its base is object, and object's base is null), while object
                    // itself gets 0.
                    for (var ancestor = curType.BaseType; ancestor != null; ancestor = ancestor.BaseType)
                    {
                        depth++;
                    }

                    type.DepthOfInheritance = depth;
                    var baseType = curType.BaseType;
                    this.AddVariants(baseType, type);

                    foreach (var interfaceType in curType.GetInterfaces())
                    {
                        this.AddVariants(interfaceType, type);
                    }
                }
            }
        }

        private void AddVariants(Type baseType, TypeDescriptor typeDescriptor)
        {
            if (baseType == null)
            {
                return;
            }

            // A fresh descriptor is built for the base type only to look up the equal instance
            // among the model's keys. That way the ImplementingTypes list of the model's own
            // instance is updated.
            var baseDescriptor = DescriptorBuilder.BuildTypeDescriptor(baseType);

            baseDescriptor =
                this._dependencyModel.DependenciesPerType.Keys.FirstOrDefault(x => x.Equals(baseDescriptor)) as TypeDescriptor;

            // Base types that were never added to the model, such as framework types outside the
            // analysed assemblies, are not linked.
            if (baseDescriptor == null)
            {
                return;
            }

            // Both lists are created on first use even when the self-reference check below adds
            // nothing, so analysed types end up with non-null lists.
            if (baseDescriptor.ImplementingTypes == null)
            {
                baseDescriptor.ImplementingTypes = new List<TypeDescriptor>();
            }

            if (!object.Equals(baseDescriptor, typeDescriptor))
            {
                baseDescriptor.ImplementingTypes.Add(typeDescriptor);
            }

            if (typeDescriptor.InheritedTypes == null)
            {
                typeDescriptor.InheritedTypes = new List<TypeDescriptor>();
            }

            if (!object.Equals(baseDescriptor, typeDescriptor))
            {
                typeDescriptor.InheritedTypes.Add(baseDescriptor);
            }
        }

        /// <summary>
        /// Builds the dependency model.
        /// </summary>
        /// <param name="assemblyFiles">List of assembly files.</param>
        public void BuildDependencies(IEnumerable<string> assemblyFiles)
        {
            // Files that LoadFile rejects, such as a missing file or one that is not an assembly,
            // are dropped without notice, and the rest are analysed.
            Assembly[] modules = assemblyFiles
                .Select(
                    x =>
                    {
                        try
                        {
                            return Assembly.LoadFile(x);
                        }
                        catch
                        {
                            return null;
                        }
                    }).Where(module => module != null).ToArray();

            this.BuildDependencies(modules);
        }

        private void AnalyzeModule(_Assembly module)
        {
            AssemblyName[] assemblies = module.GetReferencedAssemblies();

            // Each referenced assembly is preloaded from the module's own folder, first as a dll
            // and then as an exe. The static resolve handler can then return it when GetTypes
            // needs it.
            foreach (var assembly in assemblies)
            {
                if (!this._loadedAssemblies.Contains(assembly.FullName))
                {
                    var path = Path.GetDirectoryName(module.Location) + "\\" + assembly.Name;
                    try
                    {
                        if (File.Exists(path + ".dll"))
                        {
                            Assembly.LoadFrom(path + ".dll");
                        }
                        else if (File.Exists(path + ".exe"))
                        {
                            Assembly.LoadFrom(path + ".exe");
                        }

                        // The full name is recorded even when neither file exists, so the lookup
                        // is not repeated for other modules. It stays unrecorded only if loading
                        // throws.
                        this._loadedAssemblies.Add(assembly.FullName);
                    }
                    catch (Exception)
                    {
                        // Do nothing - module wasn't loadable
                    }
                }
            }

            Type[] types;
            try
            {
                types = module.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that failed to load appear as null entries in e.Types, and the parallel
                // loop below skips them. The types that did load are still analysed.
                types = e.Types;
            }
            catch
            {
                // Any other failure skips the module entirely, without adding its descriptor to
                // the model.
                return;
            }

            var assemblyDescriptor = DescriptorBuilder.BuildModuleDescriptor(module);
            // Only modules analysed here are marked as part of the project. Descriptors created
            // for referenced types elsewhere keep their default flag.
            assemblyDescriptor.IsPartOfProject = true;

            this._dependencyModel.Add(assemblyDescriptor);

            // Types are analysed concurrently. Shared descriptor lists are changed inside the
            // locks in AnalyzeType.
            Parallel.ForEach(types, type =>
            {
                if (type != null)
                {
                    this.AnalyzeType(type, assemblyDescriptor);
                }
            });
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Not interested in errors that can result from missing member information")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Not interested in errors that can result from loading types")]
        private void AnalyzeType(Type type, ModuleDescriptor moduleDescriptor)
        {
            MemberInfo[] members;

            try
            {
                // Only members declared by this type are read, so inherited members are analysed
                // once, with the type that declares them.
                members = type.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            }
            catch (Exception)
            {
                // Do nothing - members weren't loadable
                return;
            }

            var namespaceName = DescriptorBuilder.ExtractNamespaceFromType(type);
            var namespaceDescriptor = DescriptorBuilder.BuildSubmoduleDescriptor(moduleDescriptor, namespaceName);

            // Types in this namespace are skipped before the namespace or the type is added
            // anywhere.
            if (namespaceDescriptor.FullName == "XamlGeneratedNamespace")
            {
                return;
            }

            lock (_lockAddNamespace)
            {
                // Contains prevents duplicates when many types of one namespace reach this point,
                // possibly from different threads.
                if (!moduleDescriptor.Submodules.Contains(namespaceDescriptor))
                {
                    moduleDescriptor.Submodules.Add(namespaceDescriptor);
                }
            }

            this._dependencyModel.Add(namespaceDescriptor);

            var typeDescriptor = DescriptorBuilder.BuildTypeDescriptor(type, namespaceDescriptor);

            this._dependencyModel.Add(typeDescriptor);

            lock (_lockAddType)
            {
                if (!namespaceDescriptor.Types.Contains(typeDescriptor))
                {
                    namespaceDescriptor.Types.Add(typeDescriptor);
                }
            }

            this.AnalyzeAttributes(type, typeDescriptor);

            // A member descriptor for the type itself serves as the source of its base type and
            // interface references.
            var typeMember = DescriptorBuilder.BuildMemberDescriptor(type, typeDescriptor, true);

            this.AnalyzeBaseTypeReferences(type, typeMember);

            int methodCount = 0;
            int fieldCount = 0;
            foreach (MemberInfo curMember in members)
            {
                FieldInfo f = curMember as FieldInfo;
                if (f != null)
                {
                    AnalyzeField(f, typeDescriptor);
                    fieldCount++;
                }
                else
                {
                    MethodBase method = curMember as MethodBase;
                    if (method != null)
                    {
                        this.AnalyzeMethod(method, typeDescriptor);

                        // Property accessors and constructors are analysed like any method but are
                        // left out of methodCount, so they do not affect IsDataObject.
                        if (!method.Name.StartsWith("get_")
                            && !method.Name.StartsWith("set_")
                            && !object.Equals(method.Name, ".ctor")
                            && !object.Equals(method.Name, ".cctor"))
                        {
                            methodCount++;
                        }
                    }
                }
            }

            // For example, 2 methods and 3 fields give true, while 5 methods and 10 fields give
            // false because methodCount must stay below 5. fieldCount includes constants and the
            // enum value field, even though AnalyzeField skips them.
            typeDescriptor.IsDataObject = methodCount < 5 && methodCount < fieldCount;
        }

        private void AnalyzeBaseTypeReferences(Type type, MemberDescriptor typeMember)
        {
            if (type.BaseType != null)
            {
                // Base type and interface references are recorded as AccessType dependencies from
                // the type's own member descriptor.
                var baseDependency = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(type.BaseType, typeMember, ReferenceType.AccessType);
                this._dependencyModel.Add(baseDependency);
            }

            foreach (Type i in type.GetInterfaces())
            {
                var baseDependency = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(i, typeMember, ReferenceType.AccessType);
                this._dependencyModel.Add(baseDependency);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Not interested in errors that can result from loading types")]
        private void AnalyzeMethod(MethodBase method, TypeDescriptor typeDescriptor)
        {
            MemberDescriptor memberDesc = DescriptorBuilder.BuildMemberDescriptor(method, typeDescriptor, false);
            memberDesc.IsDefinedByInterface = ReflectionUtilities.IsMemberDefinedInInterface(method);
            memberDesc.IsGenerated = ReflectionUtilities.IsMemberGenerated(method);
            memberDesc.IsOverride = ReflectionUtilities.IsMemberOverride(method);
            memberDesc.IsStatic = method.IsStatic;

            IList<Instruction> instructions;
            try
            {
                // An exception in any step of this block drops the method: it is not added to the
                // type or the model. Dependencies already added before the failure stay in the
                // model.
                this.AnalyzeAttributes(method, memberDesc);

                this.AnalyzeParameters(method, memberDesc);

                var methodInfo = method as MethodInfo;
                if (methodInfo != null)
                {
                    var returnType = methodInfo.ReturnType;
                    // Open generic parameters such as T add no dependency. Closed generic or array
                    // return types are still recorded.
                    if (returnType != typeof(void) && !returnType.IsGenericParameter)
                    {
                        var dep = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(returnType, memberDesc, ReferenceType.Return);
                        this._dependencyModel.Add(dep);
                    }
                }

                int variableCount;
                instructions = this.LoadInstructions(memberDesc, method, out variableCount);
                // The raw instruction list is cached before AnalyzeInstruction walks it. Operands
                // changed there change the same instances the cache holds.
                this._dependencyModel.InstructionCache.SetInstructions(memberDesc, instructions);
                memberDesc.VariableCount = variableCount;
            }
            catch (Exception)
            {
                return;
            }

            if (instructions != null)
            {
                // This must be written as a foreach loop, otherwise there will be a .net internal null pointer exception when calling SetInstructions
                foreach (var inst in instructions)
                {
                    this.AnalyzeInstruction(inst, memberDesc);
                }

                this.AnalyzeExceptions(method, memberDesc);
            }

            typeDescriptor.Members.Add(memberDesc);
            this._dependencyModel.Add(memberDesc);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Not interested in errors that can result from missing catch types")]
        private void AnalyzeExceptions(MethodBase method, MemberDescriptor memberDescriptor)
        {
            var body = method.GetMethodBody();

            if (body == null)
            {
                return;
            }

            foreach (var exceptionClause in body.ExceptionHandlingClauses)
            {
                Type catchType;
                try
                {
                    // For a clause that is not a typed catch, such as finally or a filter,
                    // CatchType throws InvalidOperationException, and the clause is skipped.
                    catchType = exceptionClause.CatchType;
                }
                catch (InvalidOperationException)
                {
                    continue;
                }

                // Mono gives no catch type for finally and fault clauses.
                if (catchType == null)
                {
                    continue;
                }

                // Each caught exception type is recorded as a dependency of the method under
                // ReferenceType.Attribute.
                var descriptor = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(catchType, memberDescriptor, ReferenceType.Attribute);
                this._dependencyModel.Add(descriptor);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Not interested in errors that can result from missing member information")]
        [SuppressMessage("Microsoft.Usage", "CA2219:DoNotRaiseExceptionsInExceptionClauses", Justification = "Not interested in errors that can result from missing member information")]
        [SuppressMessage("Microsoft.Security", "CA2154:ExceptionHandlingClausesShouldNotProvideControlFlowThatMasksAnException", Justification = "Not interested in errors that can result from missing member information")]
        public IList<Instruction> LoadInstructions(MemberDescriptor target, MemberInfo memberInfo, out int variableCount)
        {
            variableCount = 0;
            // Members that are not methods or constructors have no body to parse and give an empty
            // list with a variable count of 0.
            if (memberInfo as MethodBase == null)
            {
                return new List<Instruction>();
            }

            // Nop instructions are left out of the parsed list.
            var parser = new CilParser() { IgnoreNop = true };
            try
            {
                var instructions = parser.ReadInstructions(memberInfo as MethodBase);
                variableCount = parser.CurrentVariableCount;

                var parameters = parser.Parameters;
                // Argument loads get a type descriptor as their operand. Ldarg_S uses a type the
                // parser already resolved, instance slot 0 uses the declaring type, and the other
                // slots use the type of the parameter they point to.
                foreach (var inst in instructions)
                {
                    if (InstructionCache.ArgumentOpCodes.Contains(inst.OpCode))
                    {
                        if (inst.OpCode == OperationCode.Ldarg_S)
                        {
                            var type = inst.OperandNonSerialized as Type;
                            if (type != null)
                            {
                                inst.Operand = DescriptorBuilder.BuildTypeDescriptor(type);
                            }
                        }
                        else if (!target.IsStatic && inst.OpCode == OperationCode.Ldarg_0)
                        {
                            inst.Operand = target.ImplementingType;
                        }
                        else
                        {
                            // For an instance method, Ldarg_2 gives slot 2 - 1 = 1, the second
                            // parameter. For a static method it gives 2 - 0 = 2, the third
                            // parameter.
                            int index = ArgumentOpcodeToIndex[inst.OpCode](inst) - (target.IsStatic ? 0 : 1);
                            // A parameter typed by an open generic parameter keeps its parsed
                            // operand.
                            if (!parameters[index].ParameterType.IsGenericParameter)
                            {
                                inst.Operand = DescriptorBuilder.BuildTypeDescriptor(parameters[index].ParameterType);
                            }
                        }
                    }
                }

                return instructions;
            }
            catch (Exception)
            {
                // Any failure during parsing or operand mapping makes the whole method count as
                // having no instructions. The variable count keeps whatever value was set before
                // the failure.
                return new List<Instruction>();
            }
        }

        private void AnalyzeInstruction(Instruction inst, MemberDescriptor memberDescriptor)
        {
            // A locals pseudo-instruction carries the method's local variable list. Each local
            // with a concrete type is recorded as a Variable dependency.
            if (inst.OpCode == OperationCode._Locals)
            {
                var locals = inst.OperandNonSerialized as IList<LocalVariableInfo>;
                if (locals != null)
                {
                    foreach (var local in locals)
                    {
                        var type = local.LocalType;
                        // An open generic local adds no dependency; the remaining locals of this
                        // method are still recorded.
                        if (type.IsGenericParameter)
                        {
                            continue;
                        }

                        var dep = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(type, memberDescriptor, ReferenceType.Variable);
                        this._dependencyModel.Add(dep);
                    }

                    // Returns only when the operand was a locals list. Otherwise the instruction
                    // is checked against the other opcode groups below.
                    return;
                }
            }

            if (InstructionCache.TypeOpCodes.Contains(inst.OpCode))
            {
                var specType = inst.OperandNonSerialized as Type;
                if (specType != null)
                {
                    if (specType.IsGenericParameter)
                    {
                        return;
                    }

                    var dep = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(specType, memberDescriptor, ReferenceType.AccessType);
                    this._dependencyModel.Add(dep);
                    // The operand is replaced by the model's type descriptor, so the cached
                    // instructions refer to model types rather than reflection types.
                    inst.Operand = dep.Target.ImplementingType;
                    return;
                }
            }

            if (InstructionCache.FieldOpCodes.Contains(inst.OpCode) || InstructionCache.MethodOpCodes.Contains(inst.OpCode))
            {
                var member = inst.OperandNonSerialized as MemberInfo;
                if (member != null)
                {
                    var dep = DescriptorBuilder.BuildDependencyDescriptorForMember(member, memberDescriptor, ReferenceType.AccessMember);
                    this._dependencyModel.Add(dep);
                    // Field and method operands are replaced by the target member descriptor from
                    // the new dependency.
                    inst.Operand = dep.Target;
                }
            }
        }

        private void AnalyzeAttributes(MemberInfo member, MemberDescriptor memberDescriptor)
        {
            // Inherited attributes are included, and every attribute type is recorded as an
            // Attribute dependency of the member.
            var attributes = member.GetCustomAttributes(true);
            foreach (Attribute attr in attributes)
            {
                var type = attr.GetType();
                if (GeneratedAttributes.Contains(type))
                {
                    // CompilerGeneratedAttribute on a get_ or set_ accessor, as on auto-property
                    // accessors, does not mark the member generated. GeneratedCodeAttribute on an
                    // accessor still does.
                    if (!(
                        (member.Name.StartsWith("get_") || member.Name.StartsWith("set_"))
                        && type == typeof(CompilerGeneratedAttribute)))
                    {
                        memberDescriptor.IsGenerated = true;
                    }
                }

                var dep = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(type, memberDescriptor, ReferenceType.Attribute);
                this._dependencyModel.Add(dep);
            }
        }

        private void AnalyzeAttributes(Type type, TypeDescriptor typeDescriptor)
        {
            // Closure classes named with this pattern are left without the generated flag, because
            // their attributes are not read at all.
            var isDisplayClass = !string.IsNullOrEmpty(type.FullName) && type.FullName.Contains("+<>c__DisplayClass");

            if (isDisplayClass)
            {
                return;
            }

            // Unlike the member version, this only sets IsGenerated and adds no attribute
            // dependencies for the type.
            var attributes = type.GetCustomAttributes(true);
            foreach (Attribute attr in attributes)
            {
                var attrType = attr.GetType();
                if (GeneratedAttributes.Contains(attrType))
                {
                    typeDescriptor.IsGenerated = true;
                }
            }
        }

        private void AnalyzeParameters(MethodBase member, MemberDescriptor memberDescriptor)
        {
            var parameters = member.GetParameters();
            // The count includes generic-typed parameters, even though no dependency is recorded
            // for them.
            memberDescriptor.ParameterCount = parameters.Count();
            foreach (var param in parameters)
            {
                var type = param.ParameterType;
                if (type.IsGenericParameter)
                {
                    continue;
                }

                var dep = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(type, memberDescriptor, ReferenceType.Parameter);
                this._dependencyModel.Add(dep);
            }
        }

        private void AnalyzeField(FieldInfo field, TypeDescriptor typeDescriptor)
        {
            // The backing field of an enum and compile-time constants are not added as members at
            // all.
            if (field.Name == "value__" || field.IsLiteral)
            {
                // Ignore the value field when analyzing enums or constant fields
                return;
            }

            var member = DescriptorBuilder.BuildMemberDescriptor(field, typeDescriptor, false);
            member.IsStatic = field.IsStatic;
            var type = field.FieldType;
            // A field typed by an open generic parameter is dropped before it is added to the type
            // or the model.
            if (type.IsGenericParameter)
            {
                return;
            }

            // A type without a full name, such as List<T> or T[], adds no dependency.
            if (type.FullName != null)
            {
                var dep = DescriptorBuilder.BuildDependencyDescriptorForTypeReference(type, member, ReferenceType.Field);
                this._dependencyModel.Add(dep);
            }

            // The field is added as a member even when its type had no full name and no dependency
            // was recorded.
            typeDescriptor.Members.Add(member);
            this._dependencyModel.Add(member);
        }
    }
}
