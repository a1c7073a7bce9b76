/*
 * Lays out a graph with a force simulation. CircularArrangement sets the start positions, then
 * nodes move over 100 rounds under three forces: a pull toward the average of each node's
 * neighbours, a push away from nearby nodes, and a spring force along edges. Before that, separate
 * connected components are tied together by temporary dummy edges between one root per component,
 * and those edges are deleted at the end. Scratch fields on each node carry state between steps:
 * __count1 holds component labels, __index marks nodes that must not move, and __count2 maps a
 * node to its slot in the displacement arrays. Each force phase only adds up displacements, and
 * FlushPositions applies their average, scaled by a step size that shrinks every round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using telnelor.GeometryWpf;

namespace telnelor.GraphWpf.Arrange
{
    /// <summary>
    /// Simulation of the Spring-Embedder
    /// </summary>
    internal class OrganicArrangement : Arrangement
    {
        // number of repetitiions to calculate optimum node positions
        const int _repetitions = 100; 

        // member variables
        protected Sketch graph;
        /// <summary>
        /// The nodes allowed to move. A node's position in this list is its slot in the
        /// displacement arrays, and it is also stored in the node's __count2.
        /// </summary>
        protected List<Node> nodesToProcess;
        /// <summary>
        /// A copy of the graph's transitions plus the dummy edges. It is used to set each
        /// transition's GenericInt flag: 1 for collapsed, 0 otherwise.
        /// </summary>
        protected List<Transition> transitionsToProcess;
        /// <summary>
        /// Temporary edges linking the component roots, created in AddDummyEdges and deleted in
        /// RemoveDummyEdges.
        /// </summary>
        protected List<Transition> dummyEdges;

        // parameters / options / options / parameters		
        double _affectingRange = 100;
        /// <summary>
        /// These six distances are overwritten from gridSize1 at the start of Arrange, so
        /// OrganizeNodes never sees these initial values.
        /// </summary>
        double _affectingRangeSquared = 100;
        double _minimumDistance = 80;
        double _equilibriumOfSpring = 50;
        double _abhesionFactor = 100;
        double _abhesionSquared = 100;

        /// <summary>
        /// Fraction of the spring stretch turned into force: with a rest length of 50, an edge 80
        /// long pulls with (80 - 50) * 0.4 = 12.
        /// </summary>
        double _springCoefficient = 0.4;
        double _orbitalCoefficient = 0.25;

        #region Arrange

        /// <summary>
        /// Organic Arrangement
        /// </summary>
        /// <param name="g">Graphed to be arranged</param>
        /// <param name="gridSize1">Preferred distance between two nodes</param>
        /// <param name="gridSize2">Unused</param>
        /// <param name="root">root Node</param>
        /// <param name="nodesToArrange">list of nodes to arrange</param>
        /// <param name="fixedOrder">fixed order of nodes, passed to the initial circular arrangement</param>
        internal override void Arrange(Sketch g, double gridSize1, double gridSize2, 
            Node root, List<Node> nodesToArrange, List<Node> fixedOrder)
        {
            // State is kept in fields so that AddDummyEdges, OrganizeNodes and RemoveDummyEdges
            // can share it. The dummy edges are created before the start layout and the
            // simulation, and are removed only after both have run.
            graph = g;
            nodesToProcess = nodesToArrange;
            // Copying the list lets dummy edges be appended without changing g.Transitions itself.
            transitionsToProcess = new List<Transition>(g.Transitions);

            // Every distance derives from gridSize1. For gridSize1 = 50 the affecting range is 100
            // (squared 10000), the spring rest length is 50, the repulsion numerator is 2500 and
            // the minimum distance is 50.
            _affectingRange = gridSize1 * 2;
            _affectingRangeSquared = _affectingRange * _affectingRange;
            _equilibriumOfSpring = gridSize1;
            _abhesionFactor = gridSize1 * 2;
            _abhesionSquared = gridSize1 * gridSize1;
            _minimumDistance = gridSize1;

            // AddDummyEdges treats __count1 == 0 as not yet visited, so every node must start at
            // zero.
            for (int i = 0; i < graph.Nodes.Count; i++) graph.Nodes[i].__count1 = 0;

            // With no root given, one is chosen by FindRoot from all graph nodes.
            if (root == null)   root = FindRoot(graph.Nodes);

            AddDummyEdges();

            {
                var circularArrangement = new CircularArrangement();
                // The circular layout gives the simulation its start positions, using 0.7 of the
                // preferred spacing for both grid sizes.
                circularArrangement.Arrange(g, gridSize1 * 0.7, gridSize1 * 0.7, root, nodesToArrange, fixedOrder);
            }

            OrganizeNodes();

            RemoveDummyEdges();
        }

        void AddDummyEdges()
        {
            // Finds the connected components with a breadth-first search that ignores edge
            // direction, picks a root in each with FindRoot, and links those roots with dummy
            // edges.
            dummyEdges = new List<Transition>();

            List<List<Node>> subgraphs = new List<List<Node>>();
            List<Node> roots = new List<Node>();

            // Component labels start at 1, leaving 0 to mean unvisited.
            int count = 0;
            List<Node> queue;
            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                Node n = graph.Nodes[i];
                if (n.__count1 == 0)
                {
                    count++;
                    n.__count1 = count;
                    queue = new List<Node>();
                    queue.Add(n);
                    // The queue grows while it is scanned, so this index loop reaches every node
                    // found. Following both outgoing and incoming edges makes the search ignore
                    // direction.
                    for (int j = 0; j < queue.Count; j++)
                    {
                        n = queue[j];
                        for (int k = 0; k < n.OutgoingDegree; k++)
                        {
                            Node sub = n.OutgoingEdges[k].Target;
                            if (sub.__count1 == 0)
                            {
                                sub.__count1 = count;
                                queue.Add(sub);
                            }
                        }
                        for (int k = 0; k < n.IncomingDegree; k++)
                        {
                            Node sub = n.IncomingEdges[k].Source;
                            if (sub.__count1 == 0)
                            {
                                sub.__count1 = count;
                                queue.Add(sub);
                            }
                        }
                    }
                    // The filled queue is the node list of one component.
                    subgraphs.Add(queue);
                }
            }

            // Labels are cleared again before the roots are chosen, so no component number is left
            // in __count1.
            for (int i = 0; i < graph.Nodes.Count; i++) graph.Nodes[i].__count1 = 0;
            for (int i = 0; i < subgraphs.Count; i++) roots.Add(FindRoot(subgraphs[i]));

            // This edge closes the ring from the last root back to the first; a single component
            // has no ring to close.
            if (roots.Count > 1)
            {
                Transition trans = new Transition();
                trans.SetConnection(roots[roots.Count - 1], roots[0]);
                dummyEdges.Add(trans);
            }

            // Together with the closing edge this links the roots in a ring. With roots r0, r1, r2
            // the edges are r2 to r0, r0 to r1 and r1 to r2. With exactly two roots, both r1 to r0
            // and r0 to r1 are added.
            for (int i = 1; i < roots.Count; i++)
            {
                Transition trans = new Transition();
                trans.SetConnection(roots[i - 1], roots[i]);
                dummyEdges.Add(trans);
            }

            // Appended so that OrganizeNodes sets the GenericInt flag on the dummy edges as well.
            transitionsToProcess.AddRange(dummyEdges);
        }

        void RemoveDummyEdges()
        {
            // The dummyEdges list itself is not cleared here; AddDummyEdges replaces it with a new
            // list on its next call.
            for (int i = 0; i < dummyEdges.Count; i++)
            {
                Transition tr = dummyEdges[i];
                tr.Source.DeleteEdge(tr);
                tr.Target.DeleteEdge(tr);
            }
        }

        #endregion

        #region OrganizeNodes

        /// <summary>
        /// positioning of nodes by mimicing electric charges
        /// </summary>
        void OrganizeNodes()
        {
            // One generator supplies the random directions used when two nodes share a position.
            Random random = new Random();

            // Every graph node starts as fixed (__index 1); the next loop releases only the nodes
            // being arranged that are not collapsed.
            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                graph.Nodes[i].__index = 1;
                graph.Nodes[i].__count1 = 0;
            }
            for (int i = 0; i < nodesToProcess.Count; i++)
            {
                nodesToProcess[i].__index = 0;
                if (nodesToProcess[i].Visibility == Visibility.Collapsed) nodesToProcess[i].__index = 1;

                // __count2 records the node's slot, so the spring phase can add the opposite force
                // to an edge's source.
                nodesToProcess[i].__count2 = i;
            }
            // GenericInt 1 marks a collapsed transition, which the spring phase skips.
            for (int i = 0; i < transitionsToProcess.Count; i++)
            {
                if (transitionsToProcess[i].Visibility == Visibility.Collapsed) transitionsToProcess[i].GenericInt = 1;
                else transitionsToProcess[i].GenericInt = 0;
            }

            int[] randomIndex = HilbertTree.CreateRandomOrder(graph.Nodes.Count);
            List<IHilbertTreeNodeData> rNodes = new List<IHilbertTreeNodeData>(graph.Nodes.Count);
            for (int i = 0; i < randomIndex.Length; i++) rNodes.Add(graph.Nodes[randomIndex[i]]);

            // Two doubles per node, x at 2i and y at 2i + 1. They are summed over a phase and
            // divided by numberOfMoves[i] in FlushPositions.
            double[] displacements = new double[nodesToProcess.Count * 2];
            int[] numberOfMoves = new int[nodesToProcess.Count];

            for (int q = 0; q < _repetitions; q++)
            {
                // The step size falls linearly: 1.0 in the first round, 0.5 in round 50 and 0.01
                // in the last.
                double _learningRatio = 1 - q / (double)_repetitions;

                double dx = 0,dy = 0,x = 0,y = 0;

                #region Orbital arrangement (stability, neighbors should not be opposit)

                // Positions change only in FlushPositions, so every node in a phase reads the same
                // positions.
                for (int i = 0; i < nodesToProcess.Count; i++)
                {
                    Node n = nodesToProcess[i];
                    if (n.__index > 0) continue;
                    int nei = n.IncomingDegree + n.OutgoingDegree;
                    // Nodes with fewer than two neighbours are skipped. Every edge counts here,
                    // including collapsed ones and edges to fixed nodes.
                    if (nei < 2) continue;

                    x = n.Left;
                    y = n.Top;
                    dx = 0;
                    dy = 0;

                    // average distance to the neighbors
                    double averageDistanceToNeighbors = 0;

                    // Calculate the function for each edges
                    for (int j = 0; j < n.IncomingDegree; j++)
                    {
                        Transition t = n.IncomingEdges[j];
                        double currentDx = t.Source.Left - x;
                        double currentDy = t.Source.Top - y;
                        dx += currentDx;
                        dy += currentDy;

                        averageDistanceToNeighbors += Math.Sqrt(currentDx * currentDx + currentDy * currentDy);
                    }
                    for (int j = 0; j < n.OutgoingDegree; j++)
                    {
                        Transition t = n.OutgoingEdges[j];
                        double currentDx = t.Target.Left - x;
                        double currentDy = t.Target.Top - y;
                        dx += currentDx;
                        dy += currentDy;

                        averageDistanceToNeighbors += Math.Sqrt(currentDx * currentDx + currentDy * currentDy);
                    }

                    // dx, dy is the sum of the offsets to the neighbours. factor is its length
                    // divided by the mean neighbour distance, clamped to the range 0.5 to 2.
                    // Example: a node at (0,0) with neighbours at (100,0) and (0,100) has sum
                    // (100,100), length 141.4, mean 100 and factor 1.414.
                    averageDistanceToNeighbors /= nei;
                    double dist = Math.Sqrt(dx * dx + dy * dy);

                    double factor = 1.0;
                    if (averageDistanceToNeighbors != 0.0)
                        factor = Math.Max(0.5, Math.Min(dist / averageDistanceToNeighbors, 2.0));

                    // Calculate the forces
                    displacements[i * 2] += dx * factor;
                    displacements[i * 2 + 1] += dy * factor;
                    // Adding nei moves makes FlushPositions divide by the neighbour count. In the
                    // example above the node moves by (70.7, 70.7) times the step size.
                    numberOfMoves[i] += nei;
                }

                FlushPositions(numberOfMoves, displacements, _learningRatio);
                #endregion

                #region repulsive force
                {
                    // The tree is rebuilt from all graph nodes each round, because the previous
                    // phase has moved them.
                    randomIndex = HilbertTree.CreateRandomOrder(graph.Nodes.Count);
                    rNodes = new List<IHilbertTreeNodeData>(graph.Nodes.Count);
                    for (int i = 0; i < randomIndex.Length; i++) rNodes.Add(graph.Nodes[randomIndex[i]]);
                    KdTree kdTree = KdTree.BuildTree(rNodes);

                    for (int i = 0; i < nodesToProcess.Count; i++)
                    {
                        Node n = nodesToProcess[i];
                        if (n.__index > 0) continue;

                        x = n.Left;
                        y = n.Top;
                        dx = 0;
                        dy = 0;

                        int numberOfForces = 0;

                        // The k-d tree query covers a square of side twice the range; the
                        // squared-distance test below trims it to a circle.
                        ComputationalRectangle area = new ComputationalRectangle(
                            x - _affectingRange, y - _affectingRange, 
                            x + _affectingRange, y + _affectingRange);
                        List<IHilbertTreeNodeData> nearObstacles = kdTree.RangeSearch(area);
                        foreach (Node node in nearObstacles)
                        {
                            // Fixed or collapsed nodes neither push nor are counted, and neither
                            // does the node itself.
                            if (node.__index != 0 || node == n) continue;

                            double ndx = x - node.Left;
                            double ndy = y - node.Top;
                            double square = ndx * ndx + ndy * ndy;
                            if (square > _affectingRangeSquared)
                                continue;

                            double Sr = 0;
                            double dist = Math.Sqrt(square);

                            // avoid division by zero
                            if (dist == 0)
                            {
                                // Coincident nodes are pushed apart in a random direction, as if
                                // they were one minimum distance apart.
                                double angle = random.NextDouble() * Math.PI * 2;
                                ndx = Math.Cos(angle) * _minimumDistance;
                                ndy = Math.Sin(angle) * _minimumDistance;
                                dist = _minimumDistance;
                            }
                            ndx /= dist;
                            ndy /= dist;

                            // Force magnitude is _abhesionSquared divided by (dist - minimum),
                            // with that divisor floored at the minimum. With the values set in
                            // Arrange the range is twice the minimum, so the floor always applies
                            // and every node in range pushes with magnitude gridSize1, e.g. 2500 /
                            // 50 = 50.
                            double dist2 = dist - _minimumDistance;
                            // avoid division by zero
                            if (dist2 < _minimumDistance)
                                dist2 = _minimumDistance;

                            Sr = _abhesionSquared / dist2;

                            // ndx, ndy points from the other node to this one, so the force pushes
                            // this node away.
                            dx += Sr * ndx;
                            dy += Sr * ndy;
                            numberOfForces++;
                        }

                        displacements[i * 2] += dx;
                        displacements[i * 2 + 1] += dy;
                        numberOfMoves[i] += numberOfForces;
                    }

                    FlushPositions(numberOfMoves, displacements, _learningRatio);
                }


                #endregion

                #region chained linear force

                // Calculate the attraction for each transition
                for (int i = 0; i < nodesToProcess.Count; i++)
                {
                    Node n = nodesToProcess[i];
                    if (n.__index > 0) continue;

                    x = n.Left;
                    y = n.Top;
                    dx = 0;
                    dy = 0;
                    int numberOfForces = 0;

                    // Each edge is handled once, from its target; the equal and opposite force
                    // goes to the source. Only an edge into a node that does not move is handled
                    // from its source.
                    for (int j = 0; j < n.OutgoingDegree; j++)
                    {
                        Transition t = n.OutgoingEdges[j];

                        if (t.GenericInt != 0 || t.Target.__index == 0) continue;

                        double dtx = t.Target.Left - x;
                        double dty = t.Target.Top - y;
                        double dist = Math.Sqrt(dtx * dtx + dty * dty);
                        // A zero-length edge keeps a zero direction, so it adds no force but still
                        // counts as a move.
                        if (dist > 0)
                        {
                            dtx /= dist;
                            dty /= dist;
                        }
                        // A positive Sa (edge stretched past the rest length) pulls toward the
                        // neighbour, and a negative Sa pushes away. For example, rest length 50
                        // and distance 30 give (30 - 50) * 0.4 = -8.
                        double Sa = (dist - _equilibriumOfSpring) * _springCoefficient;

                        dx += Sa * dtx;
                        dy += Sa * dty;
                        numberOfForces++;
                    }
                    for (int j = 0; j < n.IncomingDegree; j++)
                    {
                        Transition t = n.IncomingEdges[j];

                        if (t.GenericInt != 0) continue;

                        // Calculate the distance
                        double dtx = t.Source.Left - x;
                        double dty = t.Source.Top - y;

                        double distSquared = dtx * dtx + dty * dty;

                        double dist = Math.Sqrt(distSquared);
                        if (dist > 0)
                        {
                            dtx /= dist;
                            dty /= dist;
                        }
                        double Sa = (dist - _equilibriumOfSpring) * _springCoefficient;

                        double fdtx = (Sa * dtx);
                        double fdty = (Sa * dty);

                        dx += fdtx;
                        dy += fdty;
                        numberOfForces++;

                        // Only movable sources have a slot. Every graph node was first set to
                        // fixed, so a source with __index 0 is one of nodesToProcess and its
                        // __count2 is valid.
                        if (t.Source.__index == 0)
                        {
                            int index = t.Source.__count2;
                            displacements[index * 2] += -fdtx;
                            displacements[index * 2 + 1] += -fdty;
                            numberOfMoves[index]++;
                        }
                    }

                    displacements[i * 2] += dx;
                    displacements[i * 2 + 1] += dy;
                    numberOfMoves[i] += numberOfForces;

                }

                FlushPositions(numberOfMoves, displacements, _learningRatio);
                #endregion
            }

            // flush final positions, so you work with them again in list
            for (int i = 0; i < nodesToProcess.Count; i++)
            {
                Node n = nodesToProcess[i];
                n.Left = n.Left;
                n.Top = n.Top;
            }
        }

        /// <summary>
        /// Moves each free node by its summed displacement divided by numberOfMoves, times the step
        /// size, then zeroes its entries for the next phase.
        /// </summary>
        void FlushPositions(int[] numberOfMoves, double[] displacements, double _learningRatio)
        {
            for (int i = 0; i < nodesToProcess.Count; i++)
            {
                Node n = nodesToProcess[i];

                // do not move fixed nodes
                if (n.__index > 0) continue;
                // A node with no contributions would divide by zero, so it stays where it is.
                if (numberOfMoves[i] == 0)
                    continue;

                double x = n.Left;
                double y = n.Top;

                // calculate average forces
                double dx = displacements[i * 2] / numberOfMoves[i];
                double dy = displacements[i * 2 + 1] / numberOfMoves[i];

                n.Left = x + dx * _learningRatio;
                n.Top = y + dy * _learningRatio;
                displacements[i * 2] = 0;
                displacements[i * 2 + 1] = 0;
                numberOfMoves[i] = 0;
            }
        }
        #endregion

    }
}
