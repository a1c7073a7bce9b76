using System.Collections.Generic;

namespace DependencyAnalysis.DataModel
{
    /// <summary>
    /// The whole analysed project: the modules it is made of.
    /// </summary>
    public class ProjectDescriptor : IDescriptor
    {
        public string Identifier { get; set; }
        public string FullName { get; set; }
        public IEnumerable<ModuleDescriptor> Modules { get; set; }
        public IDescriptor Parent { get { return null; } }
    }
}
