using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Data;
using System.Xaml;

using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Internal
{
    /// <summary>
    /// Analyzes references within XAML files.
    /// </summary>
    public class XamlAnalyzer
    {
        /// <summary>
        /// Helper class which eases access to some metadata of xaml resources.
        /// </summary>
        private class XamlEntry
        {
            public Assembly Assembly { get; set; }
            public ModuleDescriptor Module { get; set; }
            public Stream Content { get; set; }
            public string FileName { get; set; }
            /// <summary>
            /// Set before a file is traversed. AnalyzeXaml recurses through app.xaml and Source
            /// references, and this flag is what ends cycles between files.
            /// </summary>
            public bool IsAnalyzed { get; set; }
            public MemberDescriptor Member { get; set; }
        }

        #region Fields

        /// <summary>
        /// Application singleton is needed when analyzing XAML files.
        /// </summary>
        private Application _dummyApplication;

        /// <summary>
        /// Keeps track of already found xaml files.
        /// </summary>
        private readonly Dictionary<string, XamlEntry> _xamlFiles = new Dictionary<string, XamlEntry>();

        /// <summary>
        /// Keeps track of hierarchically ordered XAML files which import parent XAML files.
        /// </summary>
        private readonly Dictionary<TypeDescriptor, List<TypeDescriptor>> _xamlHierarchy =
            new Dictionary<TypeDescriptor, List<TypeDescriptor>>();

        /// <summary>
        /// Keeps track of found keyed resources within XAML files.
        /// </summary>
        private readonly Dictionary<TypeDescriptor, Dictionary<string, MemberDescriptor>> _resources =
            new Dictionary<TypeDescriptor, Dictionary<string, MemberDescriptor>>();

        /// <summary>
        /// Type of markup extension used to statically load resources.
        /// </summary>
        private static readonly Type StaticResourceExtensionType;

        /// <summary>
        /// Type of markup extention used to dynamically load resources.
        /// </summary>
        private static readonly Type DynamicResourceExtensionType;

        /// <summary>
        /// Type of object which is loaded from resource files.
        /// </summary>
        private static readonly Type ResourceDictionaryType;

        /// <summary>
        /// Type which knows how to locate the resource files.
        /// </summary>
        private static readonly Type FrameworkElementType;

        /// <summary>
        /// Type of object which make XAML elements reference each other.
        /// </summary>
        private static readonly Type BindingType;

        /// <summary>
        /// Member which is used to footprint names of XAML elements.
        /// </summary>
        private static readonly MemberInfo NameMember;

        /// <summary>
        /// This points to the source XAML file which shall be loaded.
        /// </summary>
        private static readonly MemberInfo SourceMember;

        /// <summary>
        /// Gets the name of referenced element within a data binding.
        /// </summary>
        private static readonly MemberInfo ElementNameMember;

        /// <summary>
        /// A set of simple types which is excluded from being added in analysis phase.
        /// </summary>
        private static readonly HashSet<Type> IgnoredTypes;

        #endregion

        /// <summary>
        /// Resolves the WPF types and members once. GetMember(...)[0] takes the first member of
        /// that name.
        /// </summary>
        static XamlAnalyzer()
        {
            StaticResourceExtensionType = typeof(StaticResourceExtension);
            DynamicResourceExtensionType = typeof(DynamicResourceExtension);
            ResourceDictionaryType = typeof(ResourceDictionary);
            FrameworkElementType = typeof(FrameworkElement);
            BindingType = typeof(Binding);

            // AddObjectReference creates no generated field for objects of these types.
            IgnoredTypes = new HashSet<Type> { DynamicResourceExtensionType, StaticResourceExtensionType, BindingType, typeof (Setter)};

            // Compared by reference against reader.Member.UnderlyingMember to recognise Name,
            // Source and ElementName members.
            NameMember = FrameworkElementType.GetMember("Name")[0];
            SourceMember = ResourceDictionaryType.GetMember("Source")[0];
            ElementNameMember = BindingType.GetMember("ElementName")[0];
        }

        /// <summary>
        /// Gets or sets the model which new found dependencies are appended to.
        /// </summary>
        public IDependencyModel Model { get; set; }

        /// <summary>
        /// Performs analysis by reading all XAML files within defined (module) assemblies.
        /// </summary>
        /// <param name="modules">Module assemblies which shall be analyzed.</param>
        public void Analyze(IEnumerable<Assembly> modules)
        {
            // Pack URIs need the "pack" scheme to be registered. Creating a WPF Application
            // registers it, so one is created only when the scheme is still unknown.
            if (!UriParser.IsKnownScheme("pack"))
                _dummyApplication = new Application();

            // Every markup file of every module is registered before any is analyzed. This lets
            // app.xaml and Source references find entries that belong to files read later.
            foreach (Assembly module in modules)
            {
                ModuleDescriptor mDescr = DescriptorBuilder.BuildModuleDescriptor(module);
                // WPF build output keeps compiled markup in "<assembly name>.g.resources", e.g.
                // "Foo.g.resources" for assembly Foo. Assemblies without it are skipped.
                Stream resourceStream = module.GetManifestResourceStream(module.GetName().Name + ".g.resources");

                if (resourceStream == null)
                    continue;

                using (var resourceReader = new ResourceReader(resourceStream))
                {
                    // Iterating on all xaml resources within a module ...
                    foreach (DictionaryEntry entry in resourceReader)
                    {
                        var xamlEntry = new XamlEntry
                            {
                                Module = mDescr,
                                Assembly = module,
                                Content = (Stream) entry.Value,
                                FileName = (string) entry.Key
                            };

                        // Extract loading context of analyzed xaml file
                        string fullName = xamlEntry.FileName;
                        // The folder part of the resource key becomes the submodule name. Example:
                        // module "Foo" with key "views/main.baml" gives "Foo.views", while
                        // "app.baml" gives just "Foo".
                        int lastSlashPos = fullName.LastIndexOf('/');
                        string subModuleName = mDescr.Name;
                        if (lastSlashPos > -1)
                            subModuleName += "." + fullName.Substring(0, lastSlashPos);

                        // The descriptor is built per file, so several files in one folder produce
                        // equal submodules. The checks below keep each submodule and type listed
                        // once.
                        SubmoduleDescriptor subDescr = DescriptorBuilder.BuildSubmoduleDescriptor(
                            mDescr, subModuleName);
                        if (!mDescr.Submodules.Contains(subDescr))
                            mDescr.Submodules.Add(subDescr);

                        // Add namespace descriptor to model
                        Model.Add(subDescr);

                        // Create type descriptor for currently analyzed xaml file
                        TypeDescriptor typeDescr = DescriptorBuilder.BuildXamlTypeDescriptor(
                            mDescr, fullName);
                        if (!subDescr.Types.Contains(typeDescr))
                            subDescr.Types.Add(typeDescr);

                        // Add type descriptor to model
                        Model.Add(typeDescr);

                        // Create member descriptor for currently analyzed xaml file
                        MemberDescriptor memberDescr = DescriptorBuilder.BuildXamlMemberDescriptor(typeDescr,
                                                                                                   string.Empty);

                        // Add member descriptor to type descriptor
                        if (!typeDescr.Members.Contains(memberDescr))
                            typeDescr.Members.Add(memberDescr);

                        // Add member descriptor to model
                        Model.Add(memberDescr);

                        // Finish xaml file entry properties
                        xamlEntry.Member = memberDescr;

                        // Add xaml file entry to file list
                        _xamlFiles.Add(memberDescr.ComparableIdentifier, xamlEntry);
                    }
                }
            }

            // Analyze each xaml file
            foreach (KeyValuePair<string, XamlEntry> entry in _xamlFiles)
                AnalyzeXaml(entry.Value);
        }

        /// <summary>
        /// Performs analysis of a defined XAML entry by reading it.
        /// </summary>
        /// <param name="entry">Xaml entry which shall be read.</param>
        private void AnalyzeXaml(XamlEntry entry)
        {
            // Do not reanalyze already analyzed xaml entries.
            if (entry.IsAnalyzed)
                return;

            string fileName = entry.FileName;
            Assembly module = entry.Assembly;
            Stream xamlContent = entry.Content;
            MemberDescriptor currentMember = entry.Member;

            // Prepare xaml resource
            _resources.Add(currentMember.ImplementingType, new Dictionary<string, MemberDescriptor>());
            // _resources is filled and the flag set before traversal. Recursive analysis of
            // app.xaml or imported dictionaries can then see this file as analyzed, and
            // _resources.Add is never reached twice for it. Files that are neither .baml nor .xaml
            // keep an empty resource table and are not traversed.
            entry.IsAnalyzed = true;

            // ValuesMustBeString makes every Value node a string, so string.Concat(reader.Value)
            // below yields the literal key, name or path text. LocalAssembly lets types of this
            // assembly be resolved.
            if (fileName.EndsWith(".baml"))
            {
                // Read BAML files by .NET 4.0 baml reader
                using (xamlContent)
                using (var reader = new Baml2006Reader(xamlContent, new XamlReaderSettings
                    {
                        ValuesMustBeString = true, 
                        LocalAssembly = module
                    }))
                    Traverse(currentMember, reader);
            }
            else if (fileName.EndsWith(".xaml"))
            {
                // Read XAML files by .NET 4.0 xmal reader
                using (xamlContent)
                using (var reader = new XamlXmlReader(xamlContent, new XamlXmlReaderSettings
                    {
                        ValuesMustBeString = true, 
                        LocalAssembly = module
                    }))
                    Traverse(currentMember, reader);
            }
        }

        /// <summary>
        /// Performs the XAML traversal by processing defined xaml reader.
        /// </summary>
        /// <param name="xamlMemberDescriptor">Descriptor of currently analyzed member.</param>
        /// <param name="reader">Reader which is processed.</param>
        private void Traverse(MemberDescriptor xamlMemberDescriptor, XamlReader reader)
        {
            // Prepare hierarchy and build up resource collection
            _xamlHierarchy[xamlMemberDescriptor.ImplementingType] = new List<TypeDescriptor>();

            // Per-file counter per type name, used to generate field names such as "Button'1",
            // "Button'2".
            var genericMemberNames = new Dictionary<string, int>();

            // Implicitly add App.xaml type as parent
            AddImplicitDictionaries(xamlMemberDescriptor);

            // These flags are set on StartObject or StartMember and read at the next Value node,
            // which then clears all of them.
            bool isNameMember = false;
            bool isKeyMember = false;
            bool isElementNameMember = false;
            bool isResourceProviderObject = false;
            bool isSourceMember = false;

            // The object that references found in values are attributed to. Resource extensions
            // and bindings keep it unchanged. Setter and types without a CLR type set it to null,
            // because AddObjectReference returns null for them, and references are then not
            // resolved until the next object.
            MemberDescriptor lastMember = null;

            // Iterate until there are no more elements in the file stream
            try
            {
                while (reader.Read())
                {
                    // Read start object node ...
                    if (reader.NodeType == XamlNodeType.StartObject)
                    {
                        // Add object reference as member of dynamically created field in resource dictionary
                        MemberDescriptor fieldDescr = AddObjectReference(xamlMemberDescriptor, reader,
                                                                         genericMemberNames);

                        // Is current object a resource provider object?
                        if (reader.Type.UnderlyingType == StaticResourceExtensionType ||
                            reader.Type.UnderlyingType == DynamicResourceExtensionType)
                        {
                            // Remember resource provider object is found
                            isResourceProviderObject = true;
                        }
                        // Track current dynamically created field as reference source for references
                        // if created field does not represent a BindingType instance
                        else if (!BindingType.IsAssignableFrom(reader.Type.UnderlyingType))
                        {
                            //Safe XAML object as resource provider
                            lastMember = fieldDescr;
                        }
                    }

                    // Read member node ...
                    else if (reader.NodeType == XamlNodeType.StartMember)
                    {
                        // Track used member and add corresponding dependency
                        if (reader.Member.UnderlyingMember != null)
                        {
                            // Every member with a CLR member records that this file accesses that
                            // member.
                            DependencyDescriptor dependency = DescriptorBuilder.BuildDependencyDescriptorForMember(
                                reader.Member.UnderlyingMember, xamlMemberDescriptor, ReferenceType.AccessMember);
                            Model.Add(dependency);

                            // Point to source member?
                            if (reader.Member.UnderlyingMember == SourceMember)
                                isSourceMember = true;

                                // Target element of data binding?
                            else if (reader.Member.UnderlyingMember == ElementNameMember)
                                isElementNameMember = true;
                        }

                        // Key and name flags are recomputed on every member. Source and
                        // ElementName flags persist until the next Value node.
                        isKeyMember = reader.Member == XamlLanguage.Key;

                        // Name should be something like {http://schemas.microsoft.com/winfx/2006/xaml}Name
                        // or a NameMember which has been converted by the XamlReader to its underlying member
                        isNameMember = reader.Member == XamlLanguage.Name ||
                                       (reader.Member.UnderlyingMember != null &&
                                        reader.Member.UnderlyingMember == NameMember);
                    }

                    // Read value node ...
                    else if (reader.NodeType == XamlNodeType.Value)
                    {
                        // Read resource keys ...
                        if (isNameMember || isKeyMember)
                        {
                            // Add member to current xaml file scope
                            var memberDescr =
                                DescriptorBuilder.BuildXamlMemberDescriptor(xamlMemberDescriptor.ImplementingType,
                                                                            string.Concat(reader.Value));
                            // Both x:Name and x:Key values become members of the file type. This
                            // is how ResolveElementReference later finds keys defined in the same
                            // file.
                            xamlMemberDescriptor.ImplementingType.Members.Add(memberDescr);

                            // Add member descriptor to model
                            Model.Add(memberDescr);

                            // Track resources of current xaml file scope
                            Dictionary<string, MemberDescriptor> resources = _resources[
                                xamlMemberDescriptor.ImplementingType];
                            // The first definition of a key in a file wins; later duplicates keep
                            // the earlier descriptor.
                            if (isKeyMember && !resources.ContainsKey(string.Concat(reader.Value)))
                                resources.Add(string.Concat(reader.Value), memberDescr);
                        }

                        // Resolve resource providers ...
                        if (lastMember != null)
                        {
                            // Example: {StaticResource Brush1} yields StartObject of
                            // StaticResourceExtension, then a member, then the value "Brush1". The
                            // local lookup comes first, because parent files are searched only by
                            // ResolveResourceReference and that search never includes this file
                            // itself.
                            if (isResourceProviderObject || isElementNameMember)
                            {
                                // Try to resolve hierarchical backwards search on element reference
                                // Find a defined member on xaml type member level which has been defined before.
                                bool referenceResolved = ResolveElementReference(xamlMemberDescriptor, reader,
                                                                                 lastMember);

                                // No element reference was able to be resolved:
                                if (!referenceResolved)
                                {
                                    // Try to resolve hierarchical backward search for resource references
                                    if (isResourceProviderObject)
                                        ResolveResourceReference(xamlMemberDescriptor, reader, lastMember);
                                }
                            }
                        }

                        // Resolve source references ...
                        if (isSourceMember)
                        {
                            // The Source of a ResourceDictionary names another markup file that
                            // this one imports.
                            ResolveDictionaryReference(xamlMemberDescriptor, reader);
                        }

                        // Reset so that each flag applies only to the single value after its
                        // member.
                        isNameMember = false;
                        isKeyMember = false;
                        isElementNameMember = false;
                        isResourceProviderObject = false;
                        isSourceMember = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Missing files and unsupported features end the traversal of this file quietly.
                // Dependencies already added stay in the model. Other exceptions are rethrown with
                // their stack intact.
                if (ex is FileNotFoundException || ex is NotImplementedException)
                {
                    // Ignore some exceptions ...
                    return;
                }
                throw;
            }
        }

        /// <summary>
        /// Implicitly adds App.xaml file as parent dictionary.
        /// </summary>
        /// <param name="xamlMemberDescriptor">Descriptor of currently analyzed member.</param>
        private void AddImplicitDictionaries(MemberDescriptor xamlMemberDescriptor)
        {
            // Relies on the hierarchy list for this type, which Traverse creates before calling
            // here.
            TypeDescriptor xamlAppType = DescriptorBuilder.BuildXamlTypeDescriptor(
                xamlMemberDescriptor.ImplementingType.Submodule.Module, "app.xaml");
            if (_xamlFiles.ContainsKey(xamlAppType.ComparableIdentifier))
            {
                // app.xaml is the first direct parent, so it is checked before imported
                // dictionaries on the same level. For app.xaml itself this adds its own type.
                _xamlHierarchy[xamlMemberDescriptor.ImplementingType].Add(xamlAppType);

                // Without a resource table, app.xaml has not been analyzed yet. Analyzing it now
                // makes its keys available before this file's references are resolved.
                if (!_resources.ContainsKey(xamlAppType))
                {
                    XamlEntry xamlApp = _xamlFiles[xamlAppType.ComparableIdentifier];
                    if (!xamlApp.IsAnalyzed)
                        AnalyzeXaml(xamlApp);
                }
            }
        }

        /// <summary>
        /// Links defined resource provider to all usages.
        /// </summary>
        /// <param name="xamlMemberDescriptor">Descriptor of currently analyzed member.</param>
        /// <param name="reader">Current reader.</param>
        /// <param name="lastMember">Last defined member we can use for resource references.</param>
        private void ResolveResourceReference(MemberDescriptor xamlMemberDescriptor,
                                              XamlReader reader, MemberDescriptor lastMember)
        {
            // Keep track of scanned member namespaces
            var scannedNamespace = new HashSet<TypeDescriptor>();

            // Add first relevant namespace scope so search can start
            var relevantNamespaces = new List<TypeDescriptor>();
            // The search starts at the direct parents, not at the file itself. Example: F has
            // parents [app, D1] and D1 has parent D2; level one checks app and D1, level two
            // checks D2.
            relevantNamespaces.AddRange(_xamlHierarchy[xamlMemberDescriptor.ImplementingType]);

            // Indicate whether resource has been found or not
            bool resolved = false;

            // Iterate on relevant xaml file scopes until resource
            // has been found in some xaml file scope
            while (!resolved && relevantNamespaces.Count > 0)
            {
                // Take current snapshot of relevant namespaces
                TypeDescriptor[] checkList = relevantNamespaces.ToArray();
                // Breadth-first search: the next level is collected while the current snapshot is
                // processed.
                relevantNamespaces.Clear();

                // Check each xaml file scope ...
                foreach (TypeDescriptor xamlTypeDescriptor in checkList)
                {
                    // Xaml file scope must be non-empty ...
                    if (scannedNamespace.Contains(xamlTypeDescriptor) ||
                        !_resources.ContainsKey(xamlTypeDescriptor))
                        continue;

                    // The visited set keeps mutually importing files from looping forever. Files
                    // without a resource table are skipped, and their parents are not followed.
                    scannedNamespace.Add(xamlTypeDescriptor);

                    Dictionary<string, MemberDescriptor> resources = _resources[xamlTypeDescriptor];

                    // Resource not defined on current xaml file scope ...
                    string resourceKey = string.Concat(reader.Value);
                    // Not defined here, so this file's parents join the next level.
                    if (!resources.ContainsKey(resourceKey))
                    {
                        // Add all parent xaml files which are imported to the list
                        // of scopes we want to have processed.
                        relevantNamespaces.AddRange(_xamlHierarchy[xamlTypeDescriptor]);
                        continue;
                    }

                    // Add dependency from current member to xaml file defining resource
                    MemberDescriptor source = resources[resourceKey];
                    DependencyDescriptor dependency =
                        DescriptorBuilder.BuildDependencyDescriptor(
                            lastMember, source, ReferenceType.AccessMember);
                    Model.Add(dependency);

                    // Stop loop because resource has been found
                    resolved = true;
                    // The first match ends the whole search, so a key found on a nearer level
                    // hides the same key further out.
                    break;
                }
            }
        }

        /// <summary>
        /// Links currently found member to last found member on the xaml file scope.
        /// </summary>
        /// <param name="xamlMemberDescriptor">Descriptor of currently analyzed member.</param>
        /// <param name="reader">Current reader.</param>
        /// <param name="lastMember">Last defined member we can use for element references.</param>
        /// <returns>True if reference has been resolved, false otherwise.</returns>
        private bool ResolveElementReference(MemberDescriptor xamlMemberDescriptor,
                                             XamlReader reader, MemberDescriptor lastMember)
        {
            // Matches the first member of the file type with that name. This includes x:Name and
            // x:Key members, so duplicate names resolve to the earliest one.
            MemberDescriptor source = xamlMemberDescriptor.ImplementingType.Members.FirstOrDefault(
                x => x.Name == string.Concat(reader.Value));
            if (source != null && lastMember != null)
            {
                DependencyDescriptor dependency =
                    DescriptorBuilder.BuildDependencyDescriptor(lastMember, source, ReferenceType.AccessMember);
                Model.Add(dependency);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the source of currently found object and links the source XAML file
        /// to the usage of that XAML object.
        /// </summary>
        /// <param name="xamlMemberDescriptor">Descriptor of currently analyzed member.</param>
        /// <param name="reader">Current reader.</param>
        private void ResolveDictionaryReference(MemberDescriptor xamlMemberDescriptor,
                                                XamlReader reader)
        {
            // Check if transition to other xaml file exists and this
            // file has not already been read.
            bool isOtherXamlFile = false;
            string filePath = string.Concat(reader.Value);
            // Paths are normalised to forward slashes before splitting.
            filePath = filePath.Replace("\\", "/");
            MemberDescriptor otherResourceDictionary = null;

            try
            {
                // Try to create source references ...
                if (filePath.StartsWith("pack:"))
                {
                    // Uri of a pack scheme needs an absolute uri
                    var uri = new Uri(filePath, UriKind.RelativeOrAbsolute);

                    // Convert Pack URI to Part URI since we are dealing
                    // with the files as parts of a package.
                    filePath = PackUriHelper.GetPartUri(uri).ToString();
                }
                
                // We need to strip all leading '/'
                string[] parts = filePath.TrimStart('/').Split(new[]{";component/"}, StringSplitOptions.None);

                // Try to find assembly which contains the file or
                // use the containing assembly of the loading xaml file as fallback
                IDescriptor module = Model.DependenciesPerModule.Keys.FirstOrDefault(
                        x => ((ModuleDescriptor) x).Name == parts[0])
                    ?? xamlMemberDescriptor.ImplementingType.Submodule.Module;

                TypeDescriptor typeDescriptor = DescriptorBuilder.BuildXamlTypeDescriptor(
                    (ModuleDescriptor)module, (parts.Length == 1 ? parts[0] : parts[1]).TrimStart('/', '.').ToLower());

                // Does the xaml file currently analyzed import other xamls?
                if (_xamlFiles.ContainsKey(typeDescriptor.ComparableIdentifier))
                    isOtherXamlFile = true;

                // Create member for other xaml file
                otherResourceDictionary =
                    DescriptorBuilder.BuildXamlMemberDescriptor(
                    typeDescriptor, string.Empty);

                // Add imported xaml file to namespace hierarchy - it is important
                // that these entries are added in processing order, innermost-to-outermost
                _xamlHierarchy[xamlMemberDescriptor.ImplementingType].Add(typeDescriptor);

                // Add dependency to xaml file (xaml member descriptor)
                DependencyDescriptor dependency =
                    DescriptorBuilder.BuildDependencyDescriptor(
                    xamlMemberDescriptor, otherResourceDictionary, ReferenceType.AccessType);
                // The hierarchy entry and dependency are recorded even when the file is not among
                // the known markup files.
                Model.Add(dependency);
            }
            catch (UriFormatException)
            {
                // Not all external references are created by Uri instances,
                // e.g. in WPF clipart gallery 101 (2010) we have <ResourceDictionary Source="Styles.xaml" />.
            }

            // An imported file is analyzed at once, so its keys are in _resources before later
            // references in this file are resolved. A file that is already being analyzed stops
            // the recursion through IsAnalyzed.
            if (isOtherXamlFile && otherResourceDictionary != null &&
                _xamlFiles.ContainsKey(otherResourceDictionary.ComparableIdentifier))
            {
                // Recoursively analyze not analyzed included xamls ...
                XamlEntry otherResource =
                    _xamlFiles[otherResourceDictionary.ComparableIdentifier];
                if (!otherResource.IsAnalyzed)
                    AnalyzeXaml(otherResource);

            }
        }

        /// <summary>
        /// Adds resources defined within XAML to dependency model to track their usage.
        /// </summary>
        /// <param name="xamlMemberDescriptor">Descriptor of currently analyzed member.</param>
        /// <param name="currentReader">Current reader.</param>
        /// <param name="genericMemberNames">Dictionary keeping track of all typed instances we have already found.</param>
        /// <returns>Xaml member descriptor presenting the field within XAML file.</returns>
        private MemberDescriptor AddObjectReference(MemberDescriptor xamlMemberDescriptor,
            XamlReader currentReader, Dictionary<string, int> genericMemberNames)
        {
            // Returns null for ignored types and for objects without a CLR type. The caller may
            // store that null as lastMember.
            if (currentReader.Type.UnderlyingType != null &&
                !IgnoredTypes.Contains(currentReader.Type.UnderlyingType))
            {
                // Found object has generic type
                Type type = currentReader.Type.UnderlyingType;
                string typeName = type.Name;

                // Create new, generic name for each occurence of the found object
                int nameCount = genericMemberNames.ContainsKey(typeName) ? genericMemberNames[typeName] : 0;
                nameCount++;
                genericMemberNames[typeName] = nameCount;

                // Add new member to xaml file scope
                var fieldDescr =
                    new MemberDescriptor
                    {
                        Name = typeName + "'" + nameCount,
                        ImplementingType = xamlMemberDescriptor.ImplementingType,
                        Identifier = xamlMemberDescriptor.Identifier + ".$" + typeName + "'" + nameCount,
                        FullName = xamlMemberDescriptor.FullName + ".$" + typeName + "'" + nameCount,
                        MemberType = MemberType.Field
                    };
                xamlMemberDescriptor.ImplementingType.Members.Add(fieldDescr);

                // Add member descriptor to model
                Model.Add(fieldDescr);

                // Add a native reference to the found member
                DependencyDescriptor fieldDependency =
                    DescriptorBuilder.BuildDependencyDescriptorForTypeReference(type, fieldDescr,
                                                                                ReferenceType.Field);

                // Add dependency to model
                Model.Add(fieldDependency);

                return fieldDescr;
            }
            return null;
        }
    }
}
