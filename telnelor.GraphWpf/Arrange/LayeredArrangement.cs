/*
 * Computes a layered drawing of a Sketch: each node gets a layer in Top and a column in Left,
 * counted in grid cells and then scaled by the grid sizes. Arrange runs a fixed sequence:
 * RemoveCycles orders all nodes, FindBackwardEdges reverses edges that run against that order, a
 * layering pass numbers the layers, RestoreBackwardEdges swaps those edges back,
 * DetermineLayerOrdering reduces crossings inside layers, and AlignNodes with Compact picks
 * columns. The steps share instance fields (graph, nodesInInternalOrder, m_paLayerToWidth) and the
 * per-node scratch fields __index, __count1 and __count2, so they only work in this order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace telnelor.GraphWpf.Arrange
{
    /// <summary>
    /// Provides utilities for hierarchical graphs drawing.
    /// </summary>
    internal class LayeredArrangement : Arrangement
    {
        #region Fields

        /// <summary>
        /// Levels vertices.
        /// </summary>
        protected List<int> m_paLayerToWidth = new List<int>();

        /// <summary>
        /// Holds Backward - Feedback Edges
        /// </summary>
        protected List<Transition> m_aBackwardEdges = new List<Transition>();

        /// <summary>
        /// Node whose layer seeds the re-layering of a node subset. It is set only when Arrange
        /// receives a subset, either from the caller or from FindRoot, and it may lie outside that
        /// subset.
        /// </summary>
        protected Node RootNode;

        /// <summary>
        /// True while a subset is arranged. The layering methods then run a second, subset-only
        /// pass that starts at RootNode's layer.
        /// </summary>
        protected bool IsArrangingSubGraph;

        /// <summary>
        /// Running crossing total. It is set from GetCrossingCount before the greedy swaps, and
        /// each accepted swap adds its difference (alternate count minus current count), so it
        /// follows the estimate without a full recount.
        /// </summary>
        private int Cost;

        #endregion



        #region Methods


        /// <summary>
        /// Sketch being arranged. Every step after Arrange reads nodes and transitions from it
        /// rather than from parameters.
        /// </summary>
        protected Sketch graph;

        /// <summary>
        /// Nodes in internal ordering - to calculated to satisfy cross counting.
        /// </summary>
        protected List<Node> nodesInInternalOrder;

        /// <summary>
        /// Nodes whose positions are written: either all graph nodes or a copy of the requested
        /// subset. Only these get layers, columns and the final grid scaling.
        /// </summary>
        protected List<Node> nodesToProcess;

        /// <summary>
        /// Specifies the strategy used to assign levels to nodes.
        /// </summary>
        internal LayeringStrategy LayeringStrategy;

        #region ArrangeGraph
        /// <summary>
        /// Arranges the graph. If root is null, then root is determined by an internal algorithm. 
        /// fixedOrder is only used to compute cross counts if LayeringStrategy.ShortestPath is specified.
        /// </summary>
        /// <param name="g">graph to arrange</param>
        /// <param name="root">Root node; if null, choose from the nodes to arrange</param>
        internal override void Arrange(Sketch g, double gridSize1, double gridSize2, Node root, List<Node> nodesToArrange, List<Node> fixedOrder)
        {
            graph = g;
            // Marks a root that is not in the subset. Its position stays in pixels, and the
            // arranged nodes are moved relative to it after alignment.
            bool isRootRemote = false;

            // A null subset means the whole graph. RootNode is left as it was and nothing is
            // normalized here, because the layering step writes layer and slot numbers into Top
            // and Left of every node it processes.
            if (nodesToArrange == null)
            {
                //Arrange all nodes
                nodesInInternalOrder = new List<Node>(g.Nodes.Count);
                IsArrangingSubGraph = false;
                nodesToProcess = new List<Node>(g.Nodes);
            }
            else
            {
                //Arrange a subset of nodes: adapt system to sub-graph arrangement and backup grid positions
                if (fixedOrder != null)
                {
                    // Fixed nodes that are missing from the subset are appended to the caller's
                    // own list, so that list grows and these nodes get layers and columns too.
                    for (int i = 0; i < fixedOrder.Count; i++)
                    {
                        if (!nodesToArrange.Contains(fixedOrder[i]))
                            nodesToArrange.Add(fixedOrder[i]);
                    }
                }

                // This copy does not survive: RemoveCycles clears nodesInInternalOrder and refills
                // it with every graph node.
                nodesInInternalOrder = new List<Node>(nodesToArrange);

                IsArrangingSubGraph = true;
                nodesToProcess = new List<Node>(nodesToArrange);
                RootNode = root;

                if (RootNode == null)
                {
                    //Root node of sub-graph is not specified: compute one
                    RootNode = FindRoot(nodesToProcess);
                }
                // A root outside the subset is never normalized or rescaled. The block after
                // AlignNodes positions the subset below it.
                if (!nodesToArrange.Contains(RootNode))
                    isRootRemote = true;
                for (int i = 0; i < nodesToArrange.Count; i++)
                {
                    Node n = nodesToArrange[i];
                    // Converts the subset's pixel positions to grid cells; for example, Left 300
                    // with gridSize1 50 becomes 6. The loop at the end multiplies by the same
                    // sizes.
                    n.Left = n.Left / gridSize1; //Normalize
                    n.Top = n.Top / gridSize2;
                }
            }

            // Backward edges are found from the __index order that RemoveCycles leaves. Layers are
            // computed while those edges are reconnected with swapped ends, and the edges are
            // restored before ordering, so crossings are counted on the original directions.
            RemoveCycles();
            FindBackwardEdges();
            AssignLayers();
            RestoreBackwardEdges();

            // A fixed order is honoured only with ShortestPath layering. For any other strategy
            // DetermineLayerOrdering gets null and orders freely.
            if (this.LayeringStrategy != LayeringStrategy.ShortestPath)
                fixedOrder = null;

            // Ordering must come before alignment: AlignNodes reads nodesInInternalOrder as
            // consecutive layer slices, which only exist once DetermineLayerOrdering has built
            // them.
            DetermineLayerOrdering(fixedOrder);
            AlignNodes();

            if (isRootRemote)
            {
                //Root node which is not contained in the sub-graph to be arranged was placed at top-left position (0, 0)
                //Move all nodes such that the root node occupies its original position and there are no node overlapping
                //problems

                double top = double.MaxValue;

                // top becomes the smallest row among subset nodes other than the root, so the
                // shift below puts that row exactly one row under the root.
                for (int i = 0; i < nodesToArrange.Count; i++)
                {
                    Node node = nodesToArrange[i];

                    if (node != RootNode)
                        top = Math.Min(top, node.Top);
                }

                // Example: RootNode.Left 100 with gridSize1 50 gives column 2, and RootNode.Top
                // 200 with gridSize2 50 gives row 4. If the highest arranged node sits on row 0,
                // newTop is 5, so every subset node moves 2 columns right and 5 rows down.
                double left = RootNode.Left / gridSize1;
                double newTop = RootNode.Top / gridSize2 - top + 1;

                for (int i = 0; i < nodesToArrange.Count; i++)
                {
                    Node node = nodesToArrange[i];

                    if (node != RootNode)
                    {
                        node.Left += left;
                        node.Top += newTop;
                    }
                }
            }

            //Restore grid positions of the arranged nodes, all of them when no subset was given
            for (int i = 0; i < nodesToProcess.Count; i++)
            {
                // Converts grid cells back to pixels for every arranged node; for example, column
                // 3 with gridSize1 40 becomes Left 120.
                Node node = nodesToProcess[i];
                node.Left = node.Left * gridSize1;
                node.Top = node.Top  * gridSize2;

                node.Left = node.Left ;
                node.Top = node.Top ;
            }
        }

        #endregion
        #endregion



        #region Support Methods

        #region RemoveCycles
        /// <summary>
        /// removeCycles - subroutine of Coffman-Graham Layering
        /// </summary>
        protected virtual void RemoveCycles()
        {
            // The list is refilled with every graph node, not just the subset. __index mirrors
            // each node's position in the list, which the RemoveAt calls below depend on.
            nodesInInternalOrder.Clear();

            // assigns internal ordering
            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                Node n = graph.Nodes[i];
                n.__index = nodesInInternalOrder.Count; //or i ... doesn't matter
                nodesInInternalOrder.Add(n);
            }

            // nodesS1 collects nodes for the front of the order in pick order. nodesS2 collects
            // sinks for the back; each sink is prepended, so the first sink removed ends up last.
            List<Node> nodesS1 = new List<Node>();
            List<Node> nodesS2 = new List<Node>();

            // Each pass removes every current sink, then every current source, then, if nodes
            // remain, one node with the largest outdegree minus indegree. The loop ends when the
            // list is empty.
            while (nodesInInternalOrder.Count != 0)
            {
                //SINK
                Node k = ContainsSink();
                while (k != null)
                {
                    // Inserting at 0 puts later sinks ahead of earlier ones; for example, sinks
                    // found as X then Y give nodesS2 = [Y, X].
                    nodesS2.Insert(0, k);

                    //delete incoming edges
                    while (k.IncomingDegree != 0) k.DeleteIncoming(0);

                    //delete outgoing edges
                    while (k.OutgoingDegree != 0) k.DeleteOutgoing(0);

                    //delete node
                    nodesInInternalOrder.RemoveAt(k.__index);
                    // Keeps __index equal to the list position after the removal. Without this,
                    // later RemoveAt calls would drop the wrong node.
                    for (int i = k.__index; i < nodesInInternalOrder.Count; i++) nodesInInternalOrder[i].__index--;
                    k = ContainsSink();
                }

                //SOURCE
                k = ContainsSource();
                while (k != null)
                {
                    // Sources are appended, so they keep the order in which they were found.
                    nodesS1.Add(k);

                    //delete incoming edges
                    while (k.IncomingDegree != 0) k.DeleteIncoming(0);

                    //delete outgoing edges
                    while (k.OutgoingDegree != 0) k.DeleteOutgoing(0);

                    //delete node
                    nodesInInternalOrder.RemoveAt(k.__index);
                    for (int i = k.__index; i < nodesInInternalOrder.Count; i++) nodesInInternalOrder[i].__index--;
                    k = ContainsSource();
                }

                // Reached when nodes remain but none has an empty outgoing or incoming list. One
                // node is forced to the front to break the remaining cycles.
                if (nodesInInternalOrder.Count != 0)
                {
                    k = FindMaximumOutdegree();
                    nodesS1.Add(k);

                    //delete incoming edges
                    while (k.IncomingDegree != 0) k.DeleteIncoming(0);

                    //delete outgoing edges
                    while (k.OutgoingDegree != 0) k.DeleteOutgoing(0);

                    //delete node
                    nodesInInternalOrder.RemoveAt(k.__index);
                    for (int i = k.__index; i < nodesInInternalOrder.Count; i++) nodesInInternalOrder[i].__index--;
                }
            }

            // Final order: the front part in pick order, followed by the sinks.
            nodesInInternalOrder.AddRange(nodesS1);
            nodesInInternalOrder.AddRange(nodesS2);

            // Sets __index to each node's position in the computed order; FindBackwardEdges
            // compares exactly these values.
            for (int i = 0; i < nodesInInternalOrder.Count; i++)
                nodesInInternalOrder[i].__index = i;

            //Reinsert incoming and outgoing edges
            foreach (Transition t in graph.Transitions)
            {
                // Re-adds each transition of graph.Transitions to its source's outgoing list and
                // its target's incoming list. The removal loop emptied both lists of every node,
                // so nothing is listed twice.
                t.Source.OutgoingEdges.Add(t);
                t.Target.IncomingEdges.Add(t);
            }
        }

        #region Support Methods
        /// <summary>
        /// contains Sink - subroutine of removeCycles
        /// </summary>
        /// <returns>The node that contains the maximum indegree or null, if none containing at least one sink node exist</returns>
        private Node ContainsSink()
        {
            // Among nodes with no outgoing edges, keeps the one with the most incoming edges. Ties
            // go to the earliest node in nodesInInternalOrder because the comparison is strict.
            // Returns null when every node has outgoing edges.
            Node n = null;

            foreach (Node fsmnode in nodesInInternalOrder)
            {
                if (fsmnode.OutgoingDegree == 0)
                {
                    if (n == null || n.IncomingDegree < fsmnode.IncomingDegree)
                    {
                        n = fsmnode;
                    }
                }
            }

            return n;
        }

        /// <summary>
        /// containsSource - subroutine of removeCycles; works the same as contains sink but with respect to the forward edges
        /// </summary>
        /// <returns>The node that contains the maximum outdegree or null, if none containing at least one source node exist</returns>
        private Node ContainsSource()
        {
            // Mirror of ContainsSink: considers nodes without incoming edges, picks the largest
            // outdegree, takes the earliest node on ties, and returns null when there is none.
            Node n = null;

            foreach (Node fsmnode in nodesInInternalOrder)
            {
                if (fsmnode.IncomingDegree == 0)
                {
                    if (n == null || n.OutgoingDegree < fsmnode.OutgoingDegree)
                    {
                        n = fsmnode;
                    }
                }
            }

            return n;
        }

        /// <summary>
        /// Returns the vertex the maximum difference between Incoming- and Outgoing Edges
        /// </summary>
        /// <returns>The vertex the maximum difference between Incoming- and Outgoing Edges</returns>
        /// <remarks>SubProecedure of RemoveCycles</remarks>
        private Node FindMaximumOutdegree()
        {
            if (graph.Nodes.Count == 0) return null;
            // RemoveCycles only calls this while nodesInInternalOrder is non-empty, so index 0
            // exists.
            Node n = nodesInInternalOrder[0];
            foreach (Node fsmnode in nodesInInternalOrder)
            {
                // A higher outdegree minus indegree wins; equal differences go to the larger
                // outdegree; full ties keep the earlier node. For example, out 3 / in 1 beats out
                // 2 / in 0, since both differ by 2 and 3 > 2.
                if (fsmnode.OutgoingDegree - fsmnode.IncomingDegree > n.OutgoingDegree - n.IncomingDegree
                    || (fsmnode.OutgoingDegree - fsmnode.IncomingDegree == n.OutgoingDegree - n.IncomingDegree
                    && fsmnode.OutgoingDegree > n.OutgoingDegree))
                {
                    n = fsmnode;
                }
            }

            return n;
        }

        #endregion
        #endregion

        #region FindBackwardEdges
        //Determines all backward edges and reverses their directions.
        //Does only use calculated internal order of nodes.
        private void FindBackwardEdges()
        {
            // An edge is backward when its source comes later in the RemoveCycles order than its
            // target. Self-loops have equal indices and are not collected.
            for (int i = 0; i < graph.Transitions.Count; i++)
            {
                Transition t = graph.Transitions[i];
                if (t.Source.__index > t.Target.__index) m_aBackwardEdges.Add(t);
            }

            // Edges are reversed only after collection, and the list keeps them, so
            // RestoreBackwardEdges can swap exactly these back.
            foreach (Transition t in m_aBackwardEdges)
                t.SetConnection(t.Target, t.Source);
        }
        #endregion

        #region Algorithms
        #region AssignLayers
        /// <summary>
        /// Assigns nodes to layers, using an algorithm that needs as least space as possible.
        /// </summary>
        protected virtual void AssignLayers()
        {
            // Any value not listed falls through to longest-path layering.
            switch (this.LayeringStrategy)
            {
                case LayeringStrategy.LongestPath:
                    AssignLayers_LongestPath(graph.Nodes, 0, true);
                    break;

                case LayeringStrategy.ShortestPath:
                    AssignLayers_ShortestPath(graph.Nodes, 0, true);
                    break;

                case LayeringStrategy.CoffmanGraham:
                    AssignLayers_CoffmanGraham(graph.Nodes, 0, true);
                    break;

                default:
                    AssignLayers_LongestPath(graph.Nodes, 0, true);
                    break;
            }
        }

        protected void AssignLayers_CoffmanGraham(IList<Node> toProcess, int startLevel, bool checkSubGraph)
        {
        }

        /// <summary>
        /// Gives nodes without incoming edges startLevel, and every other node one more than the
        /// largest level among its predecessors in toProcess. It is a single pass in toProcess
        /// order, so a predecessor's level counts as it stands when the node is reached.
        /// </summary>
        protected void AssignLayers_LongestPath(IList<Node> toProcess, int startLevel, bool checkSubGraph)
        {
            /*
             * Determines all nodes with indegree null. These nodes are placed at the top.
             * Unvisited nodes with all source nodes already visited are also placed at the top.
             * 
             * Nodes in lower levels than 'startLevel' will be ignored at computation. So these nodes will keep their level of 
             * assignment.
             */

            int nextRootLevel = startLevel;
            int count = toProcess.Count;
            // hash gives the constant-time membership test used to ignore predecessors outside
            // toProcess.
            HashSet<Node> hash = new HashSet<Node>(toProcess);

            for (int i = 0; i < count; i++)
            {
                Node n = toProcess[i];

                if (n.IncomingDegree == 0)
                    n.__count1 = startLevel;
                else
                {
                    // The seed comes from the first incoming edge's source even when that source
                    // is outside toProcess or is the node itself. The loop below only raises the
                    // level, and only from sources in toProcess.
                    n.__count1 = n.IncomingEdges[0].Source.__count1 + 1;

                    for (int j = 0; j < n.IncomingDegree; j++)
                    {
                        Transition transition = n.IncomingEdges[j];

                        if ((transition.Source == transition.Target) ||
                            !hash.Contains(transition.Source))
                            continue; //Skip loops and edges pointing to nodes in lower sub-graph levels

                        // Raises the level to one past each larger predecessor; for example,
                        // predecessors at levels 0 and 2 give 3 in either order.
                        if (transition.Source.__count1 >= n.__count1)
                        {
                            n.__count1 = transition.Source.__count1 + 1;
                        }
                    }
                }

                // nextRootLevel ends as the highest level + 1, the number of layers; a chain A→B→C
                // from level 0 gives 0, 1, 2 and 3.
                if (n.__count1 >= nextRootLevel)
                {
                    nextRootLevel = n.__count1 + 1;
                }
            }

            //assign width of root nodes
            if (m_paLayerToWidth.Count < nextRootLevel)
            {
                // Resizes m_paLayerToWidth to exactly nextRootLevel entries, by appending zeros or
                // by removing from the end. Entries that already exist keep their values.
                for (int i = nextRootLevel - m_paLayerToWidth.Count; i > 0; i--) m_paLayerToWidth.Add(0);
            }
            else if (m_paLayerToWidth.Count > nextRootLevel)
            {
                for (int i = m_paLayerToWidth.Count - nextRootLevel; i > 0; i--) m_paLayerToWidth.RemoveAt(m_paLayerToWidth.Count - 1);
            }

            if (IsArrangingSubGraph)
            {
                // Subset pass: once all graph nodes have levels (giving RootNode one), only
                // nodesToProcess are re-levelled from RootNode's level. The inner call passes
                // false, so it neither recurses nor writes positions, but it does resize
                // m_paLayerToWidth to its own layer count.
                if (checkSubGraph) AssignLayers_LongestPath(nodesToProcess, RootNode.__count1, false);
            }

            // Positions are written only once, in the outermost call.
            if (!IsArrangingSubGraph || (IsArrangingSubGraph && checkSubGraph))
            {
                //Assign layer number and assign width for each node
                for (int i = 0; i < nodesToProcess.Count; i++)
                {
                    Node n = nodesToProcess[i];
                    // Top becomes the layer and Left the node's slot in that layer in
                    // nodesToProcess order; for example, the second node met on layer 1 gets Left
                    // 1. Each width entry ends as its layer's node count when it started at zero,
                    // which DetermineLayerOrdering uses to slice the order.
                    n.Top = n.__count1;
                    n.Left = m_paLayerToWidth[n.__count1];
                    m_paLayerToWidth[n.__count1] = m_paLayerToWidth[n.__count1] + 1;
                }
            }
        }

        /// <summary>
        /// Breadth-first layering: nodes without incoming edges get startLevel, and every other
        /// node gets one more than the first frontier node that reaches it, which is startLevel
        /// plus its shortest edge distance from a source.
        /// </summary>
        protected void AssignLayers_ShortestPath(IList<Node> toProcess, int startLevel, bool checkSubGraph)
        {
            /*
             * Determines all source nodes (indegree = 0) and assigns level to them (startLevel).
             * Computes all neughbours and their neigbours etc...
             * 
             * Nodes in lower levels than 'startLevel' will be ignored at computation. So these nodes will keep their level of 
             * assignment.
             */

            int nextRootLevel = startLevel;
            int count = toProcess.Count;
            HashSet<Node> hash = new HashSet<Node>(toProcess);
            HashSet<Node> currentNeighbours = new HashSet<Node>();

            //Initialize levels
            for (int i = 0; i < count; i++)
                toProcess[i].__count1 = -1;

            //assign layer to nodes with indegree = 0 and compute all direct (outgoing) neighbours
            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                // Sources are taken from all graph nodes and get a level even when they are not in
                // toProcess. Only their targets are filtered by toProcess.
                Node n = graph.Nodes[i];

                if (n.IncomingDegree == 0)
                {
                    n.__count1 = nextRootLevel;

                    for (int j = 0; j < n.OutgoingDegree; j++)
                    {
                        Transition t = n.OutgoingEdges[j];
                        Node neighbour = t.Target;

                        if ((t.Source == t.Target) || //Skip loops
                            !toProcess.Contains(neighbour) ||
                            currentNeighbours.Contains(neighbour))
                            continue;

                        //Assign level and add to current neighbours
                        neighbour.__count1 = nextRootLevel + 1;
                        // currentNeighbours is the frontier: the nodes at level nextRootLevel + 1
                        // found in this round.
                        currentNeighbours.Add(neighbour);
                    }
                }
            }

            //Compute layer for remaining nodes
            nextRootLevel++;

            // Each round expands the frontier by one edge. On entry, nextRootLevel equals the
            // level of the frontier being expanded.
            while (currentNeighbours.Count > 0)
            {
                List<Node> lastNeighbours = new List<Node>(currentNeighbours);
                currentNeighbours.Clear();

                for (int i = 0; i < lastNeighbours.Count; i++)
                {
                    Node node = lastNeighbours[i];

                    for (int j = 0; j < node.OutgoingEdges.Count; j++)
                    {
                        Transition t = node.OutgoingEdges[j];
                        Node neighbour = node.OutgoingEdges[j].Target;

                        if ((t.Source == t.Target) || //Skip loops
                            !toProcess.Contains(neighbour))
                            continue;

                        // A neighbour gets a level when it is unassigned (-1) or deeper than this
                        // node. Nodes already in the new frontier are skipped by Contains, so each
                        // node is levelled by the first round that reaches it.
                        if (neighbour.__count1 <= -1 || neighbour.__count1 > node.__count1)
                        {
                            if (!currentNeighbours.Contains(neighbour))
                            {
                                neighbour.__count1 = nextRootLevel + 1;
                                currentNeighbours.Add(neighbour);
                            }
                        }
                    }
                }

                // After the round that finds no new nodes, nextRootLevel is the highest level + 1;
                // a chain A→B→C from 0 gives A=0, B=1, C=2 and 3.
                nextRootLevel++;
            }

            //assign width of root nodes
            if (m_paLayerToWidth.Count < nextRootLevel)
            {
                for (int i = nextRootLevel - m_paLayerToWidth.Count; i > 0; i--) m_paLayerToWidth.Add(0);
            }
            else if (m_paLayerToWidth.Count > nextRootLevel)
            {
                for (int i = m_paLayerToWidth.Count - nextRootLevel; i > 0; i--) m_paLayerToWidth.RemoveAt(m_paLayerToWidth.Count - 1);
            }
            
            if (IsArrangingSubGraph)
            {
                // The subset pass re-levels nodesInInternalOrder, which holds every graph node in
                // RemoveCycles order, with sources starting at RootNode's level. The false flag
                // stops it from recursing or writing positions.
                if (checkSubGraph) AssignLayers_ShortestPath(nodesInInternalOrder, RootNode.__count1, false); //Arrange all nodes by using the level of the root node as initial level
            }

            if (!IsArrangingSubGraph || (IsArrangingSubGraph && checkSubGraph))
            {
                //Assign layer number and assign width for each node
                for (int i = 0; i < nodesToProcess.Count; i++)
                {
                    Node n = nodesToProcess[i];
                    // Same write-back as the longest-path variant: Top is the layer and Left the
                    // slot within it.
                    n.Top = n.__count1;
                    n.Left = m_paLayerToWidth[n.__count1];
                    m_paLayerToWidth[n.__count1] = m_paLayerToWidth[n.__count1] + 1;
                }
            }
        }
        #endregion

        /// <summary>
        /// Stable merge sort of indices[start .. start+length) by the key dists[index]; dists
        /// itself is never moved. For example, dists {3, 1, 3} with indices {0, 1, 2} gives {1, 0,
        /// 2}, with the equal keys keeping 0 before 2.
        /// </summary>
        internal static void MergeSortDoubleArray(double[] dists, int start, int length, int[] indices)
        {
            // Runs of zero or one entries need no work. This also means MergeDoubleArray is only
            // reached with at least two entries, so its buffer exists.
            if (length <= 1) return;

            int numAtBegin = length / 2;

            MergeSortDoubleArray(dists, start, numAtBegin, indices);
            MergeSortDoubleArray(dists, start + numAtBegin, length - numAtBegin, indices);

            MergeDoubleArray(dists, start, start + numAtBegin, start + length, indices);
        }

        /// <summary>
        /// Merges the sorted ranges [start, middle) and [middle, end) of indices into a temporary
        /// buffer, then copies it back starting at start.
        /// </summary>
        protected static void MergeDoubleArray(double[] dists, int start, int middle, int end, int[] indices)
        {
            int p = start;
            int q = middle;
            int s = 0;
            int[] result = null;

            if (end - start > 0) result = new int[end - start];

            while ((p < middle) && (q < end))
            {
                // Taking from the left side on equal keys makes the sort stable, which the
                // tie-break re-sort by barycenter relies on.
                if (dists[indices[p]] <= dists[indices[q]])
                {
                    result[s++] = indices[p++];
                }
                else
                {
                    result[s++] = indices[q++];
                }
            }

            while (p < middle)
            {
                result[s++] = indices[p++];
            }

            while (q < end)
            {
                result[s++] = indices[q++];
            }

            for (int i = 0; i < result.Length; i++)
            {
                indices[i + start] = result[i];
            }
        }
        #endregion

        #region DetermineLayerOrdering
        /// <summary>
        /// Rebuilds nodesInInternalOrder so that layer i occupies the slice starting at the sum of
        /// earlier widths. It then improves the order inside each slice: first a median sort per
        /// layer with barycenter tie-breaks, then adjacent swaps that lower local crossing counts,
        /// from the last layer upward and then downward. Left is kept equal to each node's slot in
        /// its layer, because all crossing tests compare Left values.
        /// </summary>
        private void DetermineLayerOrdering(List<Node> fixedOrder)
        {
            #region Preparing data structures
            List<Node> newNodesInInternalOrder = new List<Node>();

            List<Node>[] layers = new List<Node>[m_paLayerToWidth.Count];

            for (int i = 0; i < layers.Length; i++)
                layers[i] = new List<Node>();

            // 0 ... visited
            // 1 ... must not adapt position
            // 2 ... free
            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                Node node = graph.Nodes[i];
                // Every graph node starts as free (2). Nodes being arranged become 0 next, and
                // fixed ones become 1 below; nodes outside the arranged set stay 2.
                node.__count2 = 2;
            }

            for (int i = 0; i < nodesToProcess.Count; i++)
            {
                Node node = nodesToProcess[i];
                node.__count2 = 0;
                // Buckets keep nodesToProcess order, the same order in which the layering step
                // handed out slots. After concatenation, a node's position inside its slice
                // therefore equals its Left.
                layers[node.__count1].Add(node);
            }

            for (int i = 0; i < layers.Length; i++)
            {
                newNodesInInternalOrder.AddRange(layers[i]);
            }
            #endregion

            #region Preparing fixed nodes

            if (fixedOrder != null)
            {
                // A single fixed node imposes no relative order, so at least two are needed.
                if (fixedOrder.Count > 1)
                {
                    int l;
                    // The first fixed node is the anchor and stays where it is. Each later one is
                    // moved to just after the previously placed fixed node. A node already marked
                    // 1 is not moved again, and nodes are marked even when they are not found.
                    int lastIndex = newNodesInInternalOrder.IndexOf(fixedOrder[0]);
                    if (lastIndex > -1)
                    {
                        fixedOrder[0].__count2 = 1;
                        for (int i = 1; i < fixedOrder.Count; i++)
                        {
                            Node node = fixedOrder[i];
                            if (node.__count2 != 1)
                            {
                                node.__count2 = 1;
                                l = newNodesInInternalOrder.IndexOf(node);

                                if (l > -1)
                                {
                                    // Removing an entry that lies before the anchor shifts
                                    // everything one left, so the decrement keeps lastIndex on the
                                    // same node. Example: order [A, B, C, D] with fixed [C, A]
                                    // gives lastIndex 2; A is found at 0, lastIndex becomes 1,
                                    // removal gives [B, C, D], and insertion at 2 gives [B, C, A,
                                    // D].
                                    if (l < lastIndex)
                                    {
                                        lastIndex--;
                                    }

                                    newNodesInInternalOrder.RemoveAt(l);
                                    newNodesInInternalOrder.Insert(++lastIndex, node);
                                }
                            }
                        }
                    }
                }
            }

            #endregion

            #region Determine new internal order by using barycenter method
            nodesInInternalOrder.Clear();
            // The old list is emptied and replaced by the layered order built above.
            nodesInInternalOrder = newNodesInInternalOrder;

            // Passing -1 selects the mode that counts every layer.
            Cost = GetCrossingCount(-1, -1);

            bool swapped = false;

            #region Recalculate positions
            int start = 0;
            // startValues[i] is the first slot of layer i; for example, widths {1, 3, 2} give {0,
            // 1, 4}.
            int[] startValues = new int[m_paLayerToWidth.Count];

            for (int i = 0; i < m_paLayerToWidth.Count; i++)
            {
                startValues[i] = start;
                start += m_paLayerToWidth[i];
            }

            #region Bottom-Up ---------------------------
            start = 0;

            // Layers are processed from 0 upward, so each layer is sorted against the new Left
            // values of the layer before it and the old values of the layer after it.
            for (int i = 0; i < m_paLayerToWidth.Count; i++)
            {
                int width = m_paLayerToWidth[i];

                // A layer with a single node has nothing to reorder, and its Left is already 0.
                if (width > 1)
                {
                    double[] dists = new double[width];
                    double[] meds = new double[width];

                    start = startValues[i];

                    for (int j = 0; j < width; j++)
                    {
                        Node node = nodesInInternalOrder[start + j];

                        List<double> distances = new List<double>(node.IncomingDegree + node.OutgoingDegree);
                        double sum = 0;
                        int count = 0;

                        // Both incoming and outgoing neighbours count, from any layer.
                        for (int k = 0; k < node.IncomingDegree; k++)
                        {
                            Node next = node.IncomingEdges[k].Source;
                            double dist = next.Left;

                            distances.Add(dist);
                            sum += dist;
                            count++;
                        }

                        for (int k = 0; k < node.OutgoingDegree; k++)
                        {
                            Node next = node.OutgoingEdges[k].Target;
                            double dist = next.Left;

                            distances.Add(dist);
                            sum += dist;
                            count++;
                        }

                        // dists holds the mean (barycenter) and meds the median of the neighbours'
                        // columns. For example, neighbours at 0, 1, 4 give mean 5/3 and median 1,
                        // while 0, 1, 3, 4 give median 0.5 × (1 + 3) = 2.
                        if (count > 0)
                        {
                            dists[j] = sum / count;

                            distances.Sort();

                            if (count % 2 == 0)
                                meds[j] = 0.5 * (distances[count / 2 - 1] + distances[count / 2]);
                            else
                                meds[j] = distances[count / 2];
                        }
                        else
                        {
                            // A node without neighbours uses its current column as both keys, so
                            // it stays near its slot.
                            dists[j] = node.Left;
                            meds[j] = dists[j];
                        }
                    }

                    int[] indices = new int[width];

                    for (int j = 0; j < width; j++)
                    {
                        indices[j] = j;
                    }

                    MergeSortDoubleArray(meds, 0, width, indices);

                    #region RESORT ACCORDING TO BARYCENTERS
                    int lastindex = 0;
                    int num = 1;

                    // Runs of equal medians are re-sorted by mean; lastindex is where the current
                    // run starts in indices, and num is its length. Example: medians {1, 0, 1} and
                    // means {2, 0, 0.5} sort to {1, 0, 2}; the run of median 1 (entries 0 and 2)
                    // is then ordered by mean, giving {1, 2, 0}.
                    for (int j = 1; j < width; j++)
                    {
                        if (meds[indices[j]] == meds[indices[j - 1]])
                        {
                            num++;
                        }
                        else
                        {
                            if (num > 1)
                            {
                                MergeSortDoubleArray(dists, lastindex, num, indices);
                                num = 1;
                            }

                            lastindex = j;
                        }
                    }
                    // The last run is re-sorted too.
                    if (num > 1)
                        MergeSortDoubleArray(dists, lastindex, num, indices);
                    #endregion

                    #region FIX USER POSITIONED NODES
                    int firstindex = int.MaxValue;
                    List<Node> toFix = new List<Node>();
                    int count2 = 0;
                    List<Node> currnodes = new List<Node>(width);

                    // Walks the layer's slots in their old order. toFix gets the fixed nodes in
                    // that order, firstindex the smallest indices[j] over fixed slots, and
                    // currnodes the nodes in sorted order, since indices[j] is the old slot of the
                    // node that now goes to slot j.
                    for (int j = 0; j < width; j++)
                    {
                        if (nodesInInternalOrder[start + j].__count2 == 1)
                        {
                            count2++;

                            if (indices[j] < firstindex)
                                firstindex = indices[j];

                            toFix.Add(nodesInInternalOrder[start + j]);
                        }

                        currnodes.Add(nodesInInternalOrder[start + indices[j]]);
                    }

                    // Replaces the layer's slice with the sorted nodes; the list length is
                    // unchanged.
                    nodesInInternalOrder.RemoveRange(start, width);
                    nodesInInternalOrder.InsertRange(start, currnodes);

                    // With two or more fixed nodes, count2 entries starting at firstindex inside
                    // the layer are replaced by toFix.
                    if (count2 > 1)
                    {
                        nodesInInternalOrder.RemoveRange(firstindex + start, count2);
                        nodesInInternalOrder.InsertRange(firstindex + start, toFix);
                    }
                    #endregion

                    // Resets Left to the new slot numbers, so the next layer's keys and the
                    // crossing counts see this order.
                    for (int j = 0; j < width; j++)
                    {
                        nodesInInternalOrder[start + j].Left = j;
                    }
                }
            }
            #endregion

            #endregion

            #region GREEDY SWITCH ROUND 1: BOTTOM-UP
            start = 0;

            // Greedy pass from the last layer to the first. Each layer repeats full sweeps until a
            // sweep makes no swap.
            for (int i = m_paLayerToWidth.Count - 1; i > -1; i--)
            {
                int width = m_paLayerToWidth[i];
                start = startValues[i];

                do
                {
                    swapped = false;

                    for (int j = 0; j < width - 1; j++)
                    {
                        int num = 1;

                        // Fixed nodes never move. A free node is compared with the next free node,
                        // skipping any fixed ones in between.
                        if (nodesInInternalOrder[start + j].__count2 == 1)
                            continue;

                        // Because j < width - 1, slot j + 1 is inside the layer. The break stops
                        // the search at the layer's end, and the test below then skips the pair.
                        while (nodesInInternalOrder[start + j + num].__count2 == 1)
                        {
                            num++;
                            if (num + j >= width) break;
                        }

                        if (num + j < width)
                        {
                            // false counts crossings only against neighbours on higher-numbered
                            // layers. The pair is swapped only when the swapped order has strictly
                            // fewer crossings, so ties never swap.
                            int currcc = GetCrossingCount2Nodes(start + j, start + j + num, i, false);
                            int alternatecc = GetCrossingCount2Nodes(start + j + num, start + j, i, false);

                            if (alternatecc < currcc)
                            {
                                Swap(nodesInInternalOrder, start + j, start + j + num);

                                // Left moves with the node, so Left still equals the slot.
                                double fld = nodesInInternalOrder[start + j].Left;
                                nodesInInternalOrder[start + j].Left = nodesInInternalOrder[start + j + num].Left;
                                nodesInInternalOrder[start + j + num].Left = fld;

                                swapped = true;

                                Cost += alternatecc - currcc;
                            }
                        }
                    }
                }
                while (swapped);
            }
            #endregion

            #region GREEDY SWITCH ROUND 2: TOP-DOWN
            start = 0;

            // Second greedy pass from layer 0 downward, with the same skipping of fixed nodes.
            for (int i = 0; i < m_paLayerToWidth.Count; i++)
            {
                int width = m_paLayerToWidth[i];
                start = startValues[i];

                do
                {
                    swapped = false;

                    for (int j = 0; j < width - 1; j++)
                    {
                        int num = 1;

                        if (nodesInInternalOrder[start + j].__count2 == 1)
                            continue;

                        while (nodesInInternalOrder[start + j + num].__count2 == 1)
                        {
                            num++;
                            if (num + j >= width) break;
                        }

                        if (num + j < width)
                        {
                            // true counts crossings only against neighbours on lower-numbered
                            // layers.
                            int currcc = GetCrossingCount2Nodes(start + j, start + j + num, i, true);
                            int alternatecc = GetCrossingCount2Nodes(start + j + num, start + j, i, true);

                            if (alternatecc < currcc)
                            {
                                Swap(nodesInInternalOrder, start + j, start + j + num);

                                double fld = nodesInInternalOrder[start + j].Left;
                                nodesInInternalOrder[start + j].Left = nodesInInternalOrder[start + j + num].Left;
                                nodesInInternalOrder[start + j + num].Left = fld;
                                swapped = true;

                                Cost += alternatecc - currcc;
                            }
                        }
                    }
                }

                while (swapped);
            }
            #endregion

            #endregion
        }

        #region Support Methods
        /// <summary>
        /// Counts the crossing edges of two node, which are defined by their array indices
        /// </summary>
        /// <param name="index1">Index of first node in nodesInInternalOrder array</param>
        /// <param name="index2">Index of second node in nodesInInternalOrder array</param>
        /// <param name="layerlevel">Specifies the layer of both nodes</param>
        /// <param name="bottomUp">Count crossings from bottom-up or top-down</param>
        /// <returns>Number of crossings</returns>
        /// <remarks>Subprocedure of DetermineLayerOrdering</remarks>
        protected int GetCrossingCount2Nodes(int index1, int index2, int layerlevel, bool bottomUp)
        {
            // Counts crossings for n1 placed left of n2. A pair of edges crosses when n1's
            // neighbour column is greater than n2's; equal columns do not count. Outgoing targets
            // and incoming sources are counted separately and summed, each limited to the side
            // chosen by bottomUp.
            int cost = 0;

            if (index1 == index2) return 0;

            Node n1 = nodesInInternalOrder[index1];
            Node n2 = nodesInInternalOrder[index2];

            List<double> nodes1 = new List<double>();
            List<double> nodes2 = new List<double>();

            for (int i = 0; i < n1.OutgoingDegree; i++)
            {
                Node next = n1.OutgoingEdges[i].Target;

                if ((bottomUp && next.__count1 < layerlevel) ||
                    (!bottomUp && next.__count1 > layerlevel))
                {
                    nodes1.Add(next.Left);
                }
            }

            for (int i = 0; i < n2.OutgoingDegree; i++)
            {
                Node next = n2.OutgoingEdges[i].Target;

                if ((bottomUp && next.__count1 < layerlevel) ||
                    (!bottomUp && next.__count1 > layerlevel))
                {
                    nodes2.Add(next.Left);
                }
            }

            // Sorting both lists lets the loop count all inverted pairs in one merge-like walk
            // instead of comparing every pair.
            nodes1.Sort();
            nodes2.Sort();

            int id1 = 0;
            int id2 = 0;
            // Example: nodes1 {1, 3} and nodes2 {0, 2}. 1 > 0 adds 2; 1 > 2 fails, so id1 moves
            // on; 3 > 2 adds 1, for a total of 3. The swapped order yields 1, so the caller would
            // swap the pair.
            while (id1 < nodes1.Count && id2 < nodes2.Count)
            {
                if (nodes1[id1] > nodes2[id2])
                {
                    // Every neighbour of the first node from here on lies beyond this one.
                    cost += nodes1.Count - id1; id2++;
                    continue;
                }

                id1++;
            }

            // The same lists are reused for the incoming side.
            nodes1.Clear();
            nodes2.Clear();

            for (int i = 0; i < n1.IncomingDegree; i++)
            {
                Node next = n1.IncomingEdges[i].Source;

                if ((bottomUp && next.__count1 < layerlevel) ||
                    (!bottomUp && next.__count1 > layerlevel))
                {
                    nodes1.Add(next.Left);
                }
            }

            for (int i = 0; i < n2.IncomingDegree; i++)
            {
                Node next = n2.IncomingEdges[i].Source;

                if ((bottomUp && next.__count1 < layerlevel) ||
                    (!bottomUp && next.__count1 > layerlevel))
                {
                    nodes2.Add(next.Left);
                }
            }

            nodes1.Sort();
            nodes2.Sort();

            id1 = 0;
            id2 = 0;
            while (id1 < nodes1.Count && id2 < nodes2.Count)
            {
                if (nodes1[id1] > nodes2[id2])
                {
                    // Every neighbour of the first node from here on lies beyond this one.
                    cost += nodes1.Count - id1; id2++;
                    continue;
                }

                id1++;
            }

            return cost;
        }

        /// <summary>
        /// Puts every node back at the slot given by its __index, swapping each misplaced node with
        /// the later node whose __index matches. Each swap settles slot i, so one forward sweep
        /// suffices when the __index values are exactly 0..Count-1. Left values are swapped with
        /// the nodes; the value from slot i passes through an int.
        /// </summary>
        protected void UndoExchange()
        {
            for (int i = 0; i < nodesInInternalOrder.Count; i++)
            {
                if (nodesInInternalOrder[i].__index != i)
                {
                    for (int j = i + 1; j < nodesInInternalOrder.Count; j++)
                    {
                        if (nodesInInternalOrder[j].__index == i)
                        {
                            Swap(nodesInInternalOrder, i, j);

                            int fl = (int)nodesInInternalOrder[i].Left;
                            nodesInInternalOrder[i].Left = nodesInInternalOrder[j].Left;
                            nodesInInternalOrder[j].Left = fl;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swaps list entries only. Callers swap Left themselves where slot and Left must agree.
        /// </summary>
        protected void Swap(List<Node> list, int index1, int index2)
        {
            Node node1 = list[index1];
            list[index1] = list[index2];
            list[index2] = node1;
        }

        /// <summary>
        /// layer2 == -1 selects the all-layers mode regardless of layer1; otherwise layer2 is not
        /// read and only layer1 is counted. For each node pair in a layer, each pair of outgoing
        /// edges whose target columns are inverted counts once; for example, the left node going to
        /// column 2 and the right node to column 0 counts 1.
        /// </summary>
        protected int GetCrossingCount(int layer1, int layer2)
        {
            if (layer2 == -1) layer1 = -1;

            int count = 0;
            if (layer1 == -1) // Start calculating from layer0
            {
                int start = 0;
                int end = m_paLayerToWidth[0];

                // i starts at 1 but counts the slice of layer i-1, so layers 0 through Count-2 are
                // counted, and the last layer's outgoing edges are not.
                for (int i = 1; i < m_paLayerToWidth.Count; i++)
                {
                    // foreach node in layer i
                    for (int j = start; j < end; j++)
                    {
                        Node n1 = nodesInInternalOrder[j];

                        // foreach node after n1 on the same layer
                        for (int k = j + 1; k < end; k++)
                        {
                            Node n2 = nodesInInternalOrder[k];

                            for (int l = 0; l < n1.OutgoingDegree; l++)
                            {
                                double d1 = n1.OutgoingEdges[l].Target.Left;

                                for (int m = 0; m < n2.OutgoingDegree; m++)
                                {
                                    if (d1 > n2.OutgoingEdges[m].Target.Left) count++;
                                }
                            }
                        }
                    }

                    start = end;
                    end += m_paLayerToWidth[i];
                }
            }
            else
            {
                int start = 0;
                // start becomes the sum of the widths before layer1.
                for (int i = 0; i < layer1; i++)
                {
                    start += m_paLayerToWidth[i];
                }

                int end = start + m_paLayerToWidth[layer1];

                // foreach node in layer i
                for (int j = start; j < end; j++)
                {
                    Node n1 = nodesInInternalOrder[j];

                    // foreach node after n1 on the same layer
                    for (int k = j + 1; k < end; k++)
                    {
                        Node n2 = nodesInInternalOrder[k];

                        for (int l = 0; l < n1.OutgoingDegree; l++)
                        {
                            double d1 = n1.OutgoingEdges[l].Target.Left;

                            for (int m = 0; m < n2.OutgoingDegree; m++)
                            {
                                if (d1 > n2.OutgoingEdges[m].Target.Left) count++;
                            }
                        }
                    }
                }
            }

            return count;
        }
        #endregion
        #endregion

        #region Alignment

        #region AlignNodes
        /// <summary>
        /// Aligns nodes.
        /// </summary>
        protected virtual void AlignNodes()
        {
            /*
             rules:

             * local priority: output > input
             * none of the following rules can violate those above
             
             
             * 1) an edge MUST NOT cross in a backward fashion -> left = parent.left +- 1, min = 0, max =
             * rowwidth -1, try to even distance -> compact
             * auto layout: for each level, with >1 vertices, right of graph, bottom
             
             
             * distribute delta
             * Top-Down ... sort vertices whose successors where placed in a level above, left-aligned
             * Bottom-Up ... sort vertices whose predecessors where placed in a level below, right-aligned
             
             */


            //eliminate gaps
            #region Eliminate Gaps

            int start = 0;
            // Assigns final columns in four passes over the layers. Each pass computes a target
            // column per node from neighbour averages, then makes Left strictly increase inside
            // the layer, so the slot order from DetermineLayerOrdering is kept. Compact then
            // closes gaps.
            int[] startValues = new int[m_paLayerToWidth.Count];

            //determine start indices of all layers
            for (int i = 0; i < m_paLayerToWidth.Count; i++)
            {
                startValues[i] = start;
                start += m_paLayerToWidth[i];
            }
            start = 0;

            int maxw = 0;
            int maxindex = 0;

            // maxindex is the widest layer, the last one on ties because of >=. The first
            // bottom-up pass starts just above it.
            for (int i = 0; i < m_paLayerToWidth.Count; i++)
            {
                if (m_paLayerToWidth[i] >= maxw)
                {
                    maxw = m_paLayerToWidth[i];
                    maxindex = i;
                }
            }

            #region TOP-DOWN
            // Starts at 1: layer 0 keeps the columns from ordering and serves as the first
            // reference.
            for (int i = 1; i < m_paLayerToWidth.Count; i++)
            {
                int w = m_paLayerToWidth[i];

                if (w > 0)
                {
                    double[] dists = new double[w];

                    start = startValues[i];

                    int reallocgrid = 0;

                    for (int j = 0; j < w; j++)
                    {
                        Node node = nodesInInternalOrder[start + j];
                        double sum = 0;
                        int count = 0;

                        for (int k = 0; k < node.IncomingDegree; k++)
                        {
                            Node next = node.IncomingEdges[k].Source;

                            // Only neighbours on lower-numbered layers, already placed in this
                            // pass, count, and Collapsed nodes are ignored.
                            if (next.__count1 >= i || (next.Visibility == System.Windows.Visibility.Collapsed))
                                continue;

                            sum += next.Left;
                            count++;
                            // reallocgrid counts such neighbours for the first node of the layer
                            // only.
                            if (j == 0) reallocgrid++;
                        }

                        for (int k = 0; k < node.OutgoingDegree; k++)
                        {
                            Node next = node.OutgoingEdges[k].Target;

                            if (next.__count1 >= i || (next.Visibility == System.Windows.Visibility.Collapsed))
                                continue;

                            sum += next.Left;
                            count++;
                            if (j == 0) reallocgrid++;
                        }

                        if (count > 0)
                        {
                            dists[j] = sum / count;
                        }
                        else
                        {
                            dists[j] = 0;
                        }
                    }


                    int row1last = 0;
                    // The cast truncates, so a target of 2.7 becomes column 2.
                    row1last = (int)dists[0];

                    nodesInInternalOrder[start].Left = row1last;

                    // Each node takes its target or one more than its left neighbour, whichever is
                    // larger. For example, targets {2.5, 1.0, 4.0} give columns 2, 3, 4.
                    for (int j = 1; j < w; j++)
                    {
                        int nn = (int)dists[j];
                        if (nn <= row1last) nn = row1last + 1;
                        nodesInInternalOrder[start + j].Left = nn;
                        row1last = nn;
                    }

                    //Special case: Two single nodes on this layer, both not connected with something in an upper layer
                    if (reallocgrid == 0 && w > 1)
                    {
                        // The first node is placed directly left of the second instead of at the
                        // column computed for it.
                        nodesInInternalOrder[start].Left = nodesInInternalOrder[start + 1].Left - 1;
                    }
                }
            }
            #endregion

            #region BOTTOM-UP
            // Covers only the layers above the widest one, from maxindex-1 to 0, averaging
            // neighbours on higher-numbered layers. Layers below the widest keep their top-down
            // columns.
            for (int i = maxindex - 1; i > -1; i--)
            {
                int w = m_paLayerToWidth[i];

                if (w > 0)
                {
                    double[] dists = new double[w];

                    start = startValues[i];

                    int reallocgrid = 0;

                    for (int j = 0; j < w; j++)
                    {
                        Node node = nodesInInternalOrder[start + j];
                        double sum = 0;
                        int count = 0;

                        for (int k = 0; k < node.IncomingDegree; k++)
                        {
                            Node next = node.IncomingEdges[k].Source;

                            if (next.__count1 <= i || (next.Visibility == System.Windows.Visibility.Collapsed))
                                continue;

                            sum += next.Left;
                            count++;
                            if (j == 0) reallocgrid++;
                        }

                        for (int k = 0; k < node.OutgoingDegree; k++)
                        {
                            Node next = node.OutgoingEdges[k].Target;

                            if (next.__count1 <= i || (next.Visibility == System.Windows.Visibility.Collapsed))
                                continue;

                            sum += next.Left;
                            count++;
                            if (j == 0) reallocgrid++;
                        }

                        if (count > 0)
                        {
                            dists[j] = sum / count;
                        }
                        else
                        {
                            // Without lower neighbours the node keeps its current column.
                            dists[j] = node.Left;
                        }
                    }


                    int row1last = 0;
                    row1last = (int)dists[0];

                    nodesInInternalOrder[start].Left = row1last;

                    for (int j = 1; j < w; j++)
                    {
                        int nn = (int)dists[j];
                        if (nn <= row1last) nn = row1last + 1;
                        nodesInInternalOrder[start + j].Left = nn;
                        row1last = nn;
                    }

                    //Special case: Two single nodes on this layer, both not connected with something in lower layers
                    if (reallocgrid == 0 && w > 1)
                    {
                        nodesInInternalOrder[start].Left = nodesInInternalOrder[start + 1].Left - 1;
                    }
                }
            }
            #endregion

            #region Median-TOP-DOWN
            // Second top-down round, over all layers including layer 0. meds1 averages neighbours
            // on every other layer and meds2 only those on lower-numbered layers; both hold means.
            for (int i = 0; i < m_paLayerToWidth.Count; i++)
            {
                int w = m_paLayerToWidth[i];

                if (w > 0)
                {
                    double[] meds1 = new double[w];
                    double[] meds2 = new double[w];

                    start = startValues[i];

                    int reallocgrid = 0;

                    for (int j = 0; j < w; j++)
                    {
                        Node node = nodesInInternalOrder[start + j];
                        double median1Sum = 0;
                        double median2Sum = 0;
                        int median1Count = 0;
                        int median2Count = 0;

                        for (int k = 0; k < node.IncomingDegree; k++)
                        {
                            Node next = node.IncomingEdges[k].Source;

                            if ((next.__count1 == i) || (next.Visibility == System.Windows.Visibility.Collapsed))
                                continue;

                            median1Sum += next.Left;
                            median1Count++;

                            if (next.__count1 < i)
                            {
                                median2Sum += next.Left;
                                median2Count++;
                            }

                            if (j == 0) reallocgrid++;
                        }

                        for (int k = 0; k < node.OutgoingDegree; k++)
                        {
                            Node next = node.OutgoingEdges[k].Target;

                            if ((next.__count1 == i) || (next.Visibility == System.Windows.Visibility.Collapsed))
                                continue;

                            median1Sum += next.Left;
                            median1Count++;

                            if (next.__count1 < i)
                            {
                                median2Sum += next.Left;
                                median2Count++;
                            }

                            if (j == 0) reallocgrid++;
                        }

                        if (median1Count > 0)
                        {
                            meds1[j] = median1Sum / median1Count;
                        }
                        else
                        {
                            meds1[j] = node.Left;
                        }

                        if (median2Count > 0)
                        {
                            meds2[j] = median2Sum / median2Count;
                        }
                        else
                        {
                            meds2[j] = node.Left;
                        }
                    }


                    int row1last = 0;

                    // Slot 0: a lone node takes meds1. Otherwise, when meds1[0] < meds2[1],
                    // meds2[0] is used if it lies strictly above meds1[0] and below both keys of
                    // the next node, else meds1[0]. When meds1[0] >= meds2[1], meds2[0] is used.
                    // Example: meds1 {1, 3} and meds2 {2, 4}: 1 < 4, and 2 lies in (1, 3) below 4,
                    // so column 2.
                    if (w == 1)
                    {
                        row1last = (int)meds1[0];
                    }
                    else if (w > 1 && meds1[0] < meds2[1])
                    {
                        if (meds2[0] > meds1[0] && meds2[0] < meds1[1] && meds2[0] < meds2[1])
                            row1last = (int)meds2[0];
                        else
                            row1last = (int)meds1[0];
                    }
                    else
                    {
                        row1last = (int)meds2[0];
                    }
                    nodesInInternalOrder[start].Left = row1last;

                    // The same rule applies to each later slot against slot j+1, the last slot
                    // always takes meds1, and then the one-more-than-left rule applies. Continuing
                    // the example, the last node takes 3, which is above 2, giving columns 2 and
                    // 3.
                    for (int j = 1; j < w; j++)
                    {
                        int nn = row1last;

                        if (w == j + 1)
                        {
                            nn = (int)meds1[j];
                        }
                        else if (w > j + 1 && meds1[j] < meds2[j + 1])
                        {
                            if (meds2[j] > meds1[j] && meds2[j] < meds1[j + 1] && meds2[j] < meds2[j + 1])
                                nn = (int)meds2[j];
                            else
                                nn = (int)meds1[j];
                        }
                        else
                        {
                            nn = (int)meds2[j];
                        }

                        if (nn <= row1last) nn = row1last + 1;
                        nodesInInternalOrder[start + j].Left = nn;
                        row1last = nn;
                    }

                    //Special case: Two single nodes on this layer, both not connected with something in an upper layer
                    if (reallocgrid == 0 && w > 1)
                    {
                        nodesInInternalOrder[start].Left = nodesInInternalOrder[start + 1].Left - 1;
                    }
                }
            }
            #endregion

            #region Median-BOTTOM-UP
            // Mirror of the previous pass, from the last layer up to 0, with meds2 averaging
            // neighbours on higher-numbered layers.
            for (int i = m_paLayerToWidth.Count - 1; i > -1; i--)
            {
                int w = m_paLayerToWidth[i];

                if (w > 0)
                {
                    double[] meds1 = new double[w];
                    double[] meds2 = new double[w];

                    start = startValues[i];

                    int reallocgrid = 0;

                    for (int j = 0; j < w; j++)
                    {
                        Node node = nodesInInternalOrder[start + j];
                        double median1Sum = 0;
                        double median2Sum = 0;
                        int median1Count = 0;
                        int median2Count = 0;

                        for (int k = 0; k < node.IncomingDegree; k++)
                        {
                            Node next = node.IncomingEdges[k].Source;

                            if ((next.__count1 == i) || (next.Visibility == System.Windows.Visibility.Collapsed))
                                continue;

                            median1Sum += next.Left;
                            median1Count++;

                            if (next.__count1 > i)
                            {
                                median2Sum += next.Left;
                                median2Count++;
                            }

                            if (j == 0) reallocgrid++;
                        }

                        for (int k = 0; k < node.OutgoingDegree; k++)
                        {
                            Node next = node.OutgoingEdges[k].Target;

                            if ((next.__count1 == i) || (next.Visibility == System.Windows.Visibility.Collapsed))
                                continue;

                            median1Sum += next.Left;
                            median1Count++;

                            if (next.__count1 > i)
                            {
                                median2Sum += next.Left;
                                median2Count++;
                            }

                            if (j == 0) reallocgrid++;
                        }

                        if (median1Count > 0)
                        {
                            meds1[j] = median1Sum / median1Count;
                        }
                        else
                        {
                            meds1[j] = node.Left;
                        }

                        if (median2Count > 0)
                        {
                            meds2[j] = median2Sum / median2Count;
                        }
                        else
                        {
                            meds2[j] = node.Left;
                        }
                    }

                    int row1last = 0;

                    if (w == 1)
                    {
                        row1last = (int)meds1[0];
                    }
                    else if (w > 1 && meds1[0] < meds2[1])
                    {
                        if (meds2[0] > meds1[0] && meds2[0] < meds1[1] && meds2[0] < meds2[1])
                            row1last = (int)meds2[0];
                        else
                            row1last = (int)meds1[0];
                    }
                    else
                    {
                        row1last = (int)meds2[0];
                    }
                    nodesInInternalOrder[start].Left = row1last;

                    for (int j = 1; j < w; j++)
                    {
                        int nn = row1last;

                        if (w == j + 1)
                        {
                            nn = (int)meds1[j];
                        }
                        else if (w > j + 1 && meds1[j] < meds2[j + 1])
                        {
                            if (meds2[j] > meds1[j] && meds2[j] < meds1[j + 1] && meds2[j] < meds2[j + 1])
                                nn = (int)meds2[j];
                            else
                                nn = (int)meds1[j];
                        }
                        else
                        {
                            nn = (int)meds2[j];
                        }

                        if (nn <= row1last) nn = row1last + 1;
                        nodesInInternalOrder[start + j].Left = nn;
                        row1last = nn;
                    }

                    //Special case: Two single nodes on this layer, both not connected with something in lower layers
                    if (reallocgrid == 0 && w > 1)
                    {
                        nodesInInternalOrder[start].Left = nodesInInternalOrder[start + 1].Left - 1;
                    }
                }
            }
            #endregion

            Compact();
            #endregion
        }

        #region Support Methods - Compaction
        private void Compact()
        {
            // Phase one closes empty columns: curr climbs while some node sits in column curr. At
            // the first column with no node, every node to its right moves one left and the column
            // is tested again. For example, columns {0, 2, 5} become {0, 1, 2}.
            int curr = 0;
            bool col = true;
            while (col)
            {
                bool finished = false;

                for (int n = 0; !finished && n < nodesInInternalOrder.Count; n++)
                {
                    if ((int)nodesInInternalOrder[n].Left == curr)
                    {
                        curr++;
                        finished = true;
                    }
                }

                // Ends once no node lies right of curr.
                if (!finished)
                {
                    col = false;
                    for (int n = 0; n < nodesInInternalOrder.Count; n++)
                    {
                        if (nodesInInternalOrder[n].Left > curr)
                        {
                            nodesInInternalOrder[n].Left -= 1;
                            col = true;
                        }
                    }
                }
            }

            //Reallocate grid positions: so far every position is assigned to maximum one node in the grid. Nodes' top values do not 
            //any longer correspond to their layer.

            int start = 0;

            //determine start indices of all levels
            int[] startValues = new int[m_paLayerToWidth.Count];

            for (int i = 0; i < m_paLayerToWidth.Count; i++)
            {
                startValues[i] = start;
                start += m_paLayerToWidth[i];
            }
            start = 0;

            //Reallocate empty grid positions
            int[] jjs = new int[m_paLayerToWidth.Count];
            // Phase two works in rounds across layers. jjs[l] is the next unvisited slot of layer
            // l and oldj[l] the column of the last visited node there. Each round stamps its nodes
            // with the round number and records the smallest gap met where a layer resumes.
            // shifts[r+1] = shifts[r] + gap - 1 is how far round r's nodes move left.
            double[] oldj = new double[m_paLayerToWidth.Count];
            for (int i = 0; i < oldj.Length; i++) oldj[i] = double.MinValue;

            List<double> shifts = new List<double>();
            shifts.Add(0);

            int currShift = 0;

            for (int i = 0; i < nodesInInternalOrder.Count; i++)
            {
                // From here __count1 holds a round number, not the layer; Top still holds the
                // layer.
                nodesInInternalOrder[i].__count1 = -1;  //For determining the cell difference of each node to its original grid position
            }

            bool col2 = true;
            // dir persists across rounds: 1 walks toward higher layer numbers and -1 back toward
            // layer 0.
            int dir = 1;

            while (col2)
            {
                #region Find node that is next to be placed
                // Picks the layer whose next unvisited node has the smallest column, the lowest
                // layer on ties. When every layer is finished, nextindex stays 0, the round places
                // nothing and the loop ends.
                int nextindex = 0;
                double mindist = double.MaxValue;
                double dist;
                for (int i = 0; i < m_paLayerToWidth.Count; i++)
                {
                    if (jjs[i] < m_paLayerToWidth[i])
                    {
                        dist = nodesInInternalOrder[startValues[i] + jjs[i]].Left;
                        if (dist < mindist)
                        {
                            mindist = dist;
                            nextindex = i;
                        }
                    }
                }
                #endregion

                double oldjnew = 0;
                col2 = false;
                double mindiffRow = double.MaxValue;
                bool[] check = new bool[m_paLayerToWidth.Count];

                // Traverse downwards if bottommost level contains next node
                // Traverse upwards if upper level contains next node
                //
                int cc = nextindex;
                while (cc < m_paLayerToWidth.Count && cc > -1)
                {
                    // Determine node that is next to be placed at this level
                    start = startValues[cc];

                    double oldj1 = 0;

                    int currj = jjs[cc];

                    // Gap between the next node and the last one visited in this layer, measured
                    // at most once per layer per round through check.
                    if (currj > 0 && currj < m_paLayerToWidth[cc] && check[cc] == false)
                    {
                        mindiffRow = Math.Min(mindiffRow, nodesInInternalOrder[start + currj].Left - nodesInInternalOrder[start + currj - 1].Left);
                    }

                    for (int j = currj; j < m_paLayerToWidth[cc]; j++)
                    {
                        // A node lying more than one column past this layer's last visited node,
                        // and past the last column placed in the previous layer this round, ends
                        // this layer's share of the round. The first node placed in a round is
                        // taken regardless.
                        Node node = nodesInInternalOrder[start + j];

                        // Ensure to skip nodes than can be placed before their original grid position
                        if (node.Left > oldj[cc] + 1 && node.Left > oldjnew)
                        {
                            if (col2)
                            {
                                oldj1 = oldj[cc];
                                break;
                            }
                        }

                        node.__count1 = currShift;
                        oldj[cc] = node.Left;
                        jjs[cc] = j + 1;
                        col2 = true;
                        oldj1 = node.Left;
                    }

                    check[cc] = true;
                    oldjnew = oldj[cc];

                    // Consider finding a node in an upper level that is also ready to be placed
                    if (cc > 0 && dir == 1 && oldj1 > oldj[cc - 1])
                    {
                        // When this layer reached further right than the last column of the layer
                        // above, the walk turns toward layer 0, first raising that layer's last
                        // column to this value.
                        dir = -1;
                        oldj[cc - 1] = oldj1;
                    }

                    if (dir == -1 && cc == 0)
                    {
                        // At layer 0 the walk turns back toward higher layers. The loop ends when
                        // cc leaves the layer range.
                        dir = 1;
                    }

                    cc += dir;
                }

                // Adds the extra width of the smallest gap found this round, or nothing when no
                // gap was measured. For example, a round without a gap, then gaps of 3 and 2, give
                // shifts 0, 0, 2, 3.
                if (mindiffRow != double.MaxValue)
                    shifts.Add(shifts[currShift] + mindiffRow - 1);
                else
                    shifts.Add(shifts[currShift]);

                currShift++;
            }

            for (int i = 0; i < nodesInInternalOrder.Count; i++)
            {
                Node node = nodesInInternalOrder[i];
                // A node stamped in round r moves left by shifts[r+1]. With the shifts above,
                // round 0 nodes stay, round 1 nodes move 2 columns and round 2 nodes move 3.
                node.Left -= shifts[node.__count1 + 1];
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Swaps the ends of each edge recorded by FindBackwardEdges a second time. It runs after
        /// layering, so layer numbers reflect the reversed edges while ordering and alignment see
        /// the original directions.
        /// </summary>
        private void RestoreBackwardEdges()
        {
            foreach (Transition t in m_aBackwardEdges)
                t.SetConnection(t.Target, t.Source);
        }

        #endregion
        #endregion
    }
}
