using System.Collections.Generic;
using System.Linq;

namespace DependencyAnalysis.Algorithms.SubstringDetection
{
    /// <summary>
    /// The suffix tree of several texts: every suffix of every text is inserted, and each node
    /// knows the suffixes below it, that is, where the string it spells occurs.
    /// </summary>
    public class GeneralizedSuffixTree
    {
        protected class Node
        {
            public readonly Dictionary<char, Edge> Children = new Dictionary<char, Edge>();
            public readonly List<Occurrence> Ends = new List<Occurrence>();
            public int Depth;
            // The occurrences below the node are Occurrences[Low] up to Occurrences[High - 1].
            public int Low;
            public int High;
        }

        protected class Edge
        {
            public int Text;
            public int Start;
            public int Length;
            public Node Target;
        }

        protected struct Occurrence
        {
            public int Text;
            public int Begin;
        }

        private readonly char[][] _texts;
        private readonly Node _root = new Node();
        private readonly List<Occurrence> _occurrences = new List<Occurrence>();
        protected readonly List<Node> Nodes = new List<Node>();

        public GeneralizedSuffixTree(char[][] texts)
        {
            _texts = texts;
            for (int text = 0; text < texts.Length; text++)
            {
                for (int begin = 0; begin < texts[text].Length; begin++)
                {
                    Insert(text, begin);
                }
            }
            Number();
        }

        private void Insert(int text, int begin)
        {
            var chars = _texts[text];
            var node = _root;
            int i = begin;
            while (i < chars.Length)
            {
                Edge edge;
                if (!node.Children.TryGetValue(chars[i], out edge))
                {
                    var leaf = new Node { Depth = node.Depth + chars.Length - i };
                    node.Children[chars[i]] = new Edge { Text = text, Start = i, Length = chars.Length - i, Target = leaf };
                    node = leaf;
                    break;
                }
                var edgeChars = _texts[edge.Text];
                int k = 1;
                while (k < edge.Length && i + k < chars.Length && edgeChars[edge.Start + k] == chars[i + k])
                {
                    k++;
                }
                if (k < edge.Length)
                {
                    // The suffix leaves the edge (or ends) inside it: split the edge there.
                    var middle = new Node { Depth = node.Depth + k };
                    middle.Children[edgeChars[edge.Start + k]] = new Edge { Text = edge.Text, Start = edge.Start + k, Length = edge.Length - k, Target = edge.Target };
                    edge.Length = k;
                    edge.Target = middle;
                }
                node = edge.Target;
                i += k;
            }
            node.Ends.Add(new Occurrence { Text = text, Begin = begin });
        }

        /// <summary>
        /// Lists the occurrences in depth-first order, so those below a node form one range.
        /// </summary>
        private void Number()
        {
            var stack = new Stack<KeyValuePair<Node, bool>>();
            stack.Push(new KeyValuePair<Node, bool>(_root, false));
            while (stack.Count > 0)
            {
                var entry = stack.Pop();
                var node = entry.Key;
                if (entry.Value)
                {
                    node.High = _occurrences.Count;
                    continue;
                }
                Nodes.Add(node);
                node.Low = _occurrences.Count;
                _occurrences.AddRange(node.Ends);
                stack.Push(new KeyValuePair<Node, bool>(node, true));
                foreach (var edge in node.Children.Values)
                {
                    stack.Push(new KeyValuePair<Node, bool>(edge.Target, false));
                }
            }
        }

        /// <summary>
        /// The maximal substrings of at least minimalLength characters that occur in two texts or
        /// more: no longer string occurs at the same places, on either side.
        /// </summary>
        public IList<CommonSubstring> FindCommonSubstrings(int minimalLength)
        {
            var result = new List<CommonSubstring>();
            foreach (var node in Nodes)
            {
                if (node.Depth == 0 || node.Depth < minimalLength)
                {
                    continue;
                }
                var occurrences = _occurrences.GetRange(node.Low, node.High - node.Low);
                if (occurrences.Select(x => x.Text).Distinct().Count() < 2)
                {
                    continue;
                }
                // Left-maximal: the occurrences do not all follow the same character.
                var preceding = occurrences.Select(x => x.Begin == 0 ? -1 : _texts[x.Text][x.Begin - 1]).Distinct().Count();
                if (preceding < 2 && occurrences.All(x => x.Begin > 0))
                {
                    continue;
                }
                result.Add(CreateSubstring(node));
            }
            return result.OrderBy(x => x.TextIndices[0]).ThenBy(x => x.BeginIndices[0]).ToList();
        }

        protected CommonSubstring CreateSubstring(Node node)
        {
            var occurrences = _occurrences.GetRange(node.Low, node.High - node.Low)
                .OrderBy(x => x.Text).ThenBy(x => x.Begin).ToList();
            return new CommonSubstring
            {
                Length = node.Depth,
                TextIndices = occurrences.Select(x => x.Text).ToArray(),
                BeginIndices = occurrences.Select(x => x.Begin).ToArray()
            };
        }
    }
}
