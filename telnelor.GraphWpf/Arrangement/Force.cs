/*
 * Lays out graph nodes with a force-directed simulation. Nodes start at seeded random spots. Then,
 * for a fixed number of passes, each node is pushed away from nearby nodes found through a Hilbert
 * tree range search and pulled toward the nodes it shares edges with. Positions are kept as
 * centers in a parallel array indexed like the node list, and each node's GenericMarker holds that
 * index so that nodes returned by the search can be mapped back. FlushPositions copies the centers
 * to Left and Top so that each rebuilt tree sees the latest layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using telnelor.GeometryWpf;
using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Arrangement
{
    public class Force : IArrangement
    {
        /// <summary>
        /// Number of simulation passes; it is also the divisor of the linear cooling schedule.
        /// </summary>
        private const int MaxRepititions = 100;

        /// <summary>
        /// Multiplier on a node's larger side that gives the radius of its repulsion search; a 100
        /// by 100 node searches 1000 units around its center.
        /// </summary>
        private const double AffectingRange = 10;

        private readonly List<INode> _nodes;

        private readonly NodeArrangementData[] _nodeArrangement;

        public Force(IGraph graph)
        {
            _nodes = graph.Nodes.Cast<INode>().ToList();
            // Sized once from the node count; Arrange fills one entry per node, matched by index.
            _nodeArrangement = new NodeArrangementData[_nodes.Count];
        }

        public void Arrange()
        {
            //Initialize
            double totalWidth = 0.0;
            double totalHeight = 0.0;

            foreach (INode node in _nodes)
            {
                totalWidth += node.Width;
                totalHeight += node.Height;
            }

            // The layout box grows with the square root of the summed sizes: four 100-wide nodes
            // give sqrt(400) * 4 = 80.
            totalWidth = Math.Sqrt(totalWidth) * 4;
            totalHeight = Math.Sqrt(totalHeight) * 4;

            // Fixed seed, so the same graph always starts from the same positions and gives the
            // same layout.
            Random rnd = new Random(1);
            for (int i = 0; i < _nodeArrangement.Length; i++)
            {
                _nodeArrangement[i] = new NodeArrangementData
                {
                    X = rnd.NextDouble() * totalWidth,
                    Y = rnd.NextDouble() * totalHeight
                };
                // Lets a node returned by the range search be mapped back to its arrangement
                // entry.
                _nodes[i].GenericMarker = i;
            }
            // The first pass builds its tree from these start positions as well.
            FlushPositions();

            const double DisplacementCalibrator = 8;
            double area = totalWidth * totalHeight;
            // The largest step a node may take; it starts at a tenth of the box's longer side and
            // shrinks each pass.
            double maxDis = 0.1 * Math.Max(totalWidth, totalHeight);
            double temp = maxDis;
            // Ideal distance between nodes; the Max guards against dividing by zero for an empty
            // graph.
            double k = DisplacementCalibrator * Math.Sqrt(area / Math.Max(_nodes.Count, 1));

            // Attraction is negative, so when multiplied by the unit vector pointing away from a
            // neighbor it pulls the node toward that neighbor, growing with the square of the
            // distance.
            Func<double, double> fa = x => (-x * x) / k;
            // Repulsion falls with distance; the floor of 1 keeps coincident nodes from getting an
            // infinite force.
            Func<double, double> fr = x => (k * k) / Math.Max(1.0, x);

            for (int repetition = 0; repetition < MaxRepititions; repetition++)
            {
                // Build a bounding volume hierarchy using the current node positions.
                HilbertTree tree = HilbertTree.BuildTree(_nodes.Cast<IHilbertTreeNode>().ToList());

                // We now have a tree to work with.
                for (int index = 0; index < _nodes.Count; index++)
                {
                    INode node = _nodes[index];
                    NodeArrangementData nodeArrangement = _nodeArrangement[index];

                    var point = new Point(nodeArrangement.X, nodeArrangement.Y);
                    double dx = 0, dy = 0;

                    //find the neighbourhood that is affected by the repulsion force.
                    HashSet<IHilbertTreeNode> nodes = new HashSet<IHilbertTreeNode>();
                    double affectingRange = Math.Max(node.Width, node.Height) * AffectingRange;
                    ComputationalCircle circle = new ComputationalCircle(point.X,
                        point.Y, affectingRange);
                    // If the node itself is found, its zero distance leaves its direction at 0,0,
                    // so it adds no force.
                    HilbertTree.RangeSearch(tree.GetRoot(), circle, nodes);

                    //Repelling force
                    foreach (Node n in nodes)
                    {
                        NodeArrangementData data = _nodeArrangement[n.GenericMarker];
                        var pt2 = new Point(data.X, data.Y);

                        double ddx = point.X - pt2.X;
                        double ddy = point.Y - pt2.Y;
                        double dist = Math.Sqrt(ddx * ddx + ddy * ddy);
                        // Coincident points keep a zero direction, so they push each other nowhere
                        // instead of dividing by zero.
                        if (dist > 0)
                        {
                            ddx /= dist;
                            ddy /= dist;
                        }

                        double repelForce = fr(dist);
                        dx += ddx * repelForce;
                        dy += ddy * repelForce;
                    }


                    //Attracting force
                    var affecting = node.IncomingEdges.Select(x => x.Source)
                       .Union(node.OutgoingEdges.Select(x => x.Target));
                    // Union drops duplicates, so a neighbor linked both ways pulls only once; each
                    // pull is then halved by the 0.5 factor.
                    foreach (INode node2 in affecting)
                    {
                        NodeArrangementData data = _nodeArrangement[node2.GenericMarker];
                        var pt2 = new Point(data.X, data.Y);

                        double ddx = point.X - pt2.X;
                        double ddy = point.Y - pt2.Y;
                        double dist = Math.Sqrt(ddx * ddx + ddy * ddy);
                        if (dist > 0)
                        {
                            ddx /= dist;
                            ddy /= dist;
                        }

                        double attFactor = fa(dist);
                        dx += ddx * attFactor * 0.5;
                        dy += ddy * attFactor * 0.5;
                    }

                    double length = Math.Sqrt(dx * dx + dy * dy);
                    if (length > 0)
                    {
                        // Moves along the net force but never by more than temp, which limits
                        // later passes to small adjustments.
                        nodeArrangement.X += dx / length * Math.Min(temp, length);
                        nodeArrangement.Y += dy / length * Math.Min(temp, length);
                    }
                }
                FlushPositions();
                // Linear cooling: after pass 49, temp is half of maxDis. Because the update after
                // pass 0 leaves temp at maxDis, the first two passes share the full step.
                temp = (1.0 - ((double)repetition / MaxRepititions)) * maxDis;
            }
            FlushPositions();
        }

        private void FlushPositions()
        {
            for (int i = 0; i < _nodes.Count; i++)
            {
                // Arrangement data holds centers, so half the size is subtracted to get the
                // top-left corner.
                _nodes[i].Left = _nodeArrangement[i].X - _nodes[i].Width * 0.5;
                _nodes[i].Top = _nodeArrangement[i].Y - _nodes[i].Height * 0.5;
            }
        }
    }
}
