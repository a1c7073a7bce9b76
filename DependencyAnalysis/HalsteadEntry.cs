/*
 * Holds the four Halstead counts for one descriptor, all starting at zero.
 */
namespace DependencyAnalysis
{
    public class HalsteadEntry
    {
        public int DistinctOperators = 0;
        public int DistinctOperands = 0;
        public int TotalOperators = 0;
        public int TotalOperands = 0;
    }
}
