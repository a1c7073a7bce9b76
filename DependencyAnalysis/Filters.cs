using DependencyAnalysis.DataModel;

namespace DependencyAnalysis
{
    /// <summary>
    /// Where-clauses that keep the descriptors of the analysed project and leave out referenced
    /// modules and generated code.
    /// </summary>
    public static class Filters
    {
        public static bool MyModules(ModuleDescriptor module)
        {
            return module.IsPartOfProject;
        }

        public static bool MySubmodules(SubmoduleDescriptor submodule)
        {
            return submodule.Module != null && MyModules(submodule.Module);
        }

        public static bool MyTypes(TypeDescriptor type)
        {
            return !type.IsGenerated && type.Submodule != null && MySubmodules(type.Submodule);
        }

        public static bool MyMembers(MemberDescriptor member)
        {
            return !member.IsGenerated && member.ImplementingType != null && MyTypes(member.ImplementingType);
        }
    }
}
