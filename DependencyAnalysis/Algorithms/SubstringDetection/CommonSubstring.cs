namespace DependencyAnalysis.Algorithms.SubstringDetection
{
    /// <summary>
    /// A substring found in several places: TextIndices[i] and BeginIndices[i] give the text and
    /// the position of its i-th occurrence.
    /// </summary>
    public class CommonSubstring
    {
        public int Length { get; set; }
        public int[] TextIndices { get; set; }
        public int[] BeginIndices { get; set; }
    }
}
