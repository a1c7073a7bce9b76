/*
 * Plain data holder that pairs an instruction count with member descriptors and integer start
 * indices.
 */
namespace DependencyAnalysis.DataModel
{
    public class CodeDuplicate
    {
        public int NumberOfInstructions { get; set; }
        public MemberDescriptor[] Members { get; set; }
        public int[] StartIndices { get; set; }
    }
}
