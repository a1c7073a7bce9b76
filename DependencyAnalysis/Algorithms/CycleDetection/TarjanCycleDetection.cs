/*
 * Finds the strongly connected components of a DependencyNode graph with Tarjan's algorithm. A
 * depth-first search numbers the nodes in visit order and keeps the visited ones on a stack. When
 * a node's LowLink still equals its own index, it pops that node's component. Only components of
 * two or more nodes, which are true cycles, are returned.
 */
namespace DependencyAnalysis.Algorithms.CycleDetection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///  Algorithm to find all cycles.
    /// </summary>
    internal class TarjanCycleDetection
    {
        private IList<IList<DependencyNode>> _stronglyConnectedComponents;
        private Stack<DependencyNode> _stack;

        private int _index;

        /// <summary>
        /// Lets the model report cycles.
        /// </summary>
        /// <param name="graph">The model graph.</param>
        /// <returns>The strongly connected components.</returns>
        public IList<IList<DependencyNode>> ReportCycles(IList<DependencyNode> graph)
        {
            this._stronglyConnectedComponents = new List<IList<DependencyNode>>();

            this._index = 0;
            this._stack = new Stack<DependencyNode>();

            foreach (var dependencyNode in graph)
            {
                // A node with a non-negative CylceIndex was already reached by an earlier search
                // from another root, so it is skipped.
                if (dependencyNode.CylceIndex < 0)
                {
                    this.FindLinks(dependencyNode);
                }
            }

            return this._stronglyConnectedComponents;
        }

        private void FindLinks(DependencyNode v)
        {
            v.CylceIndex = this._index;
            v.LowLink = this._index;
            this._index++;

            this._stack.Push(v);

            foreach (var dependencyNode in v.Dependencies)
            {
                if (dependencyNode.CylceIndex < 0)
                {
                    this.FindLinks(dependencyNode);
                    // This is a tree edge. The child's LowLink is passed up, so a path from the
                    // child back to an ancestor also lowers the parent's LowLink.
                    v.LowLink = Math.Min(v.LowLink, dependencyNode.LowLink);
                }
                else if (this._stack.Contains(dependencyNode))
                {
                    // This edge leads to a node still on the stack, which is in the component
                    // being built. A node already popped belongs to a finished component and
                    // leaves LowLink unchanged.
                    v.LowLink = Math.Min(v.LowLink, dependencyNode.CylceIndex);
                }
            }

            // No descendant reaches a node below v, so v is the root of its component and
            // everything above it on the stack belongs to that component.
            if (v.LowLink == v.CylceIndex)
            {
                this.ConvertToNodes(v);
            }
        }

        private void ConvertToNodes(DependencyNode v)
        {
            var results = new List<DependencyNode>();
            DependencyNode w;
            do
            {
                w = this._stack.Pop();
                results.Add(w);
            }
            while (v != w);

            // A lone node is its own component and is dropped, so a node that depends only on
            // itself is not reported.
            if (results.Count > 1)
            {
                this._stronglyConnectedComponents.Add(results);
            }
        }
    }
}
