/*
 * Finds dependency cycles as strongly connected components, using Tarjan's depth-first algorithm.
 * ReportCycles resets the shared counter, stack and result list, then starts FindLinks from each
 * unvisited node. FindLinks numbers each node and lowers its LowLink from its descendants and from
 * nodes still on the stack. When a node's LowLink equals its own index, FindLinks pops that node's
 * whole component off the stack.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace DependencyAnalysis.Algorithms {
    internal class TarjanCycleDetection {
        #region Fields

        private IList<IList<DependencyNode>> _stronglyConnectedComponents;

        private Stack<DependencyNode> _stack;
        private int _index;

        #endregion

        #region Methods

        public IList<IList<DependencyNode>> ReportCycles(IList<DependencyNode> graph) {
            _stronglyConnectedComponents = new List<IList<DependencyNode>>();
            _index = 0;
            _stack = new Stack<DependencyNode>();
            foreach (var node in graph) {
                // A node whose CylceIndex is zero or more counts as already visited, so every
                // index must be negative before each run.
                if (node.CylceIndex < 0)
                    FindLinks(node);
            }
            return _stronglyConnectedComponents;
        }

        private void FindLinks(DependencyNode v) {
            v.CylceIndex = _index;
            v.LowLink = _index;
            _index++;
            _stack.Push(v);
            foreach (var node in v.Dependencies) {
                if (node.CylceIndex < 0) {
                    FindLinks(node);
                    v.LowLink = Math.Min(v.LowLink, node.LowLink);

                } else if (_stack.Contains(node)) {
                    v.LowLink = Math.Min(v.LowLink, node.CylceIndex);
                }
            }
            if (v.LowLink != v.CylceIndex)
                return;
            var stronglyConnectedSet = new List<DependencyNode>();
            DependencyNode w;
            do {
                w = _stack.Pop();
                stronglyConnectedSet.Add(w);
            } while (v != w);
            // One-node components are dropped, even a node that depends on itself, so only cycles
            // of two or more nodes are reported.
            if (stronglyConnectedSet.Count > 1)
                _stronglyConnectedComponents.Add(stronglyConnectedSet);
        }

        #endregion
    }
}
