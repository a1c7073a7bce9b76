namespace DependencyAnalysis.Algorithms.SubstringDetection
{
    /// <summary>
    /// The suffix tree of one text.
    /// </summary>
    public class SuffixTree : GeneralizedSuffixTree
    {
        public SuffixTree(char[] text) : base(new[] { text })
        {
        }

        /// <summary>
        /// The longest substring that occurs at least twice in the text, with every position it
        /// starts at; null when no character repeats.
        /// </summary>
        public CommonSubstring FindLongestRepeatition()
        {
            Node deepest = null;
            foreach (var node in Nodes)
            {
                if (node.Depth > 0 && node.High - node.Low >= 2 && (deepest == null || node.Depth > deepest.Depth))
                {
                    deepest = node;
                }
            }
            return deepest == null ? null : CreateSubstring(deepest);
        }
    }
}
