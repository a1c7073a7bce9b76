/*
 * Nodes of a two-dimensional tree in which each stored item appears as four nodes, one per corner
 * of its bounding box, and the split axis alternates between X at even depths and Y at odd depths.
 * Insert walks down by the representing corner, attaches the new node as a leaf with the half of
 * its parent's controlled region on its side of the split, and widens each ancestor's bounding
 * region on the way back. FindRegionNode answers nearest-corner queries by pruning on controlled
 * regions. Report collects whole subtrees for range search. TakeOver and RecalculateRegion rebuild
 * corners and regions after a node is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace telnelor.GeometryWpf
{
    /// <summary>
    /// Result of a nearest search: the node found and the distance from the query point to its
    /// representing corner, with double.MaxValue when the node was filtered out.
    /// </summary>
    internal class DistNode
    {
        internal double Distance;
        internal HilbertTreeNode Node;
    }

    /// <summary>Represents a node of a hilbert tree</summary>
    public class HilbertTreeNode
    {
        /// <summary>
        /// Starts inverted, with left and top at double.MaxValue and right and bottom at
        /// double.MinValue, so the first Math.Min/Math.Max union in Insert yields exactly the other
        /// box.
        /// </summary>
        private ComputationalRectangle _b =
            new ComputationalRectangle(double.MaxValue, double.MaxValue, double.MinValue, double.MinValue);
        /// <summary>
        /// Gets or sets the bounding region to which this node belongs to
        /// </summary>
        public ComputationalRectangle BoundingRegion
        {
            get
            {
                return _b;
            }
            set
            {
                _b = value;
            }
        }

        /// <summary>
        /// The same item is stored in four nodes; LowAndHigh tells which corner of its box this one
        /// stands for.
        /// </summary>
        internal IHilbertTreeNode StoredData;
        /// <summary>
        /// Part of the plane assigned to this node by the splits of its ancestors; the root's spans
        /// the int range. Insert sets it when it attaches the node, and RecalculateRegion reshapes
        /// it in place.
        /// </summary>
        internal ComputationalRectangle ControlledRegion;
        internal HilbertTreeNode Left;
        internal HilbertTreeNode Right;

        /// <summary>
        /// Distance from the root; Depth % HilbertTree.Dimensions chooses the split axis, with 0
        /// meaning X.
        /// </summary>
        internal int Depth;
        internal LowAndHighCombination LowAndHigh;

        /// <summary>
        /// Low X means the box's L, high X its R, low Y its T and high Y its B.
        /// </summary>
        internal enum LowAndHighCombination
        {
            LowXLowY = 0,
            LowXHighY = 1,
            HighXLowY = 2,
            HighXHighY = 3
        }

        private HilbertTreeNode()
        {
        }

        internal HilbertTreeNode(IHilbertTreeNode data, LowAndHighCombination lowAndHigh)
        {
            StoredData = data;
            LowAndHigh = lowAndHigh;
        }

        internal bool IsLeaf()
        {
            return Left == null && Right == null;
        }

        /// <summary>
        /// The corner of the stored box that this node stands for, computed once and cached until
        /// the node takes over another node's data.
        /// </summary>
        internal Point RepresentingPoint
        {
            get
            {
                // Computed from the stored box only on first use, so a later change to the item's
                // box is not seen until TakeOver clears the cache.
                if (_representingPoint == null)
                {
                    ComputationalRectangle bbox = StoredData.GetBoundingBox();
                    double x = 0, y = 0;
                    switch (LowAndHigh)
                    {
                        case LowAndHighCombination.LowXLowY:
                            x = bbox.L;
                            y = bbox.T;
                            break;
                        case LowAndHighCombination.LowXHighY:
                            x = bbox.L;
                            y = bbox.B;
                            break;
                        case LowAndHighCombination.HighXLowY:
                            x = bbox.R;
                            y = bbox.T;
                            break;
                        case LowAndHighCombination.HighXHighY:
                            x = bbox.R;
                            y = bbox.B;
                            break;
                    }
                    _representingPoint = new Point(x, y);
                }
                return _representingPoint.Value;
            }
        }
        Point? _representingPoint = null;

        /// <summary>
        /// Stands for the other node's item and corner from now on, as Delete replaces a node.
        /// </summary>
        internal void TakeOver(HilbertTreeNode other)
        {
            StoredData = other.StoredData;
            LowAndHigh = other.LowAndHigh;
            _representingPoint = null;
        }

        /// <summary>
        /// Clears the children depth first, then drops this node's references to its data, children
        /// and region.
        /// </summary>
        internal void Destroy()
        {
            if (this.Left != null)
                this.Left.Destroy();
            if (this.Right != null)
                this.Right.Destroy();
            this.StoredData = null;
            this.Left = null;
            this.Right = null;
            this.ControlledRegion = null;
        }
        
        /// <summary>
        /// Adds the item of every node in the subtree; because it fills a set, the four corners of
        /// one item end up as a single entry.
        /// </summary>
        internal void Report(ref HashSet<IHilbertTreeNode> ret)
        {
              ret.Add(StoredData);

            if (Left != null)
                Left.Report(ref ret);
            if (Right != null)
                Right.Report(ref ret);
        }
        /// <summary>
        /// Requires this node's ControlledRegion to be set, as the tree does for the root. Ties on
        /// the split axis go left.
        /// </summary>
        internal void Insert(HilbertTreeNode newNode)
        {
            Point pt1 = RepresentingPoint;
            Point pt2 = newNode.RepresentingPoint;
            // Example: at depth 0 with corner (5,3) and a region spanning the int range, a new
            // corner (2,7) has 2 <= 5, so it goes left with right edge 5 and depth 1. There a
            // later corner (4,1) compares Y, and since 1 <= 7 it goes left again, with bottom edge
            // 7.
            if (Depth % HilbertTree.Dimensions == 0)
            {
                if (pt2.X <= pt1.X)
                {
                    if (Left == null)
                    {
                        Left = newNode;
                        newNode.Depth = Depth + 1;
                        newNode.ControlledRegion = new ComputationalRectangle(
                            ControlledRegion.L, ControlledRegion.T, pt1.X, ControlledRegion.B);

                        // A fresh leaf's bounding region is just its item's box.
                        newNode.BoundingRegion = newNode.StoredData.GetBoundingBox();
                    }
                    else
                    {
                        Left.Insert(newNode);
                    }

                }
                else
                {
                    if (Right == null)
                    {
                        Right = newNode;
                        newNode.Depth = Depth + 1;
                        newNode.ControlledRegion = new ComputationalRectangle(
                                                                   pt1.X, ControlledRegion.T, ControlledRegion.R, ControlledRegion.B);
                        newNode.BoundingRegion = newNode.StoredData.GetBoundingBox();
                    }
                    else
                    {
                        Right.Insert(newNode);
                    }

                }

            }
            else
            {
                if (pt2.Y <= pt1.Y)
                {
                    if (Left == null)
                    {
                        Left = newNode;
                        newNode.Depth = Depth + 1;
                        newNode.ControlledRegion = new ComputationalRectangle(
                                                                   ControlledRegion.L, ControlledRegion.T, ControlledRegion.R, pt1.Y);
                        newNode.BoundingRegion = newNode.StoredData.GetBoundingBox();
                    }
                    else
                    {
                        Left.Insert(newNode);
                    }

                }
                else
                {
                    if (Right == null)
                    {
                        Right = newNode;
                        newNode.Depth = Depth + 1;
                        newNode.ControlledRegion = new ComputationalRectangle(
                                                                   ControlledRegion.L, pt1.Y, ControlledRegion.R, ControlledRegion.B);
                        newNode.BoundingRegion = newNode.StoredData.GetBoundingBox();
                    }
                    else
                    {
                        Right.Insert(newNode);
                    }

                }

            }

            // Runs at every level as the recursion unwinds, so each ancestor of the new leaf grows
            // to cover its box.
            BoundingRegion = new ComputationalRectangle(Math.Min(BoundingRegion.L, newNode.BoundingRegion.L), Math.Min(BoundingRegion.T, newNode.BoundingRegion.T),
                Math.Max(BoundingRegion.R, newNode.BoundingRegion.R), Math.Max(BoundingRegion.B, newNode.BoundingRegion.B));
        }
      
        /// <summary>
        /// Searches without a distance limit and applies range only to the result. A distance of
        /// double.MaxValue means every node reached was filtered out.
        /// </summary>
        internal IHilbertTreeNode FindNearest(double xx, double yy, double range, int direction, int types)
        {
            DistNode tmp = FindRegionNode(xx, yy, double.MaxValue, direction, types);
            if (tmp == null)
                return null;
            else if (tmp.Distance == double.MaxValue || tmp.Distance > range)
                return null;

            return tmp.Node.StoredData;
        }
        /// <summary>
        /// Returns the nearest accepted corner in this subtree that is closer than currentMinDist.
        /// It returns a node with distance double.MaxValue when only filtered nodes were reached,
        /// and null when this node's region is pruned.
        /// </summary>
        private DistNode FindRegionNode(double xx, double yy, double currentMinDist, int direction, int types)
        {
            bool ignorePoint = true;

            Point pMin = this.RepresentingPoint;
            Point pMax = this.RepresentingPoint;            
            // Euclidean distance from the query to this node's corner; for query (0,0) and corner
            // (3,4) it is 5.
            double dist = Math.Sqrt((xx - pMin.X) * (xx - pMin.X) + (yy - pMin.Y) * (yy - pMin.Y));
            
            // A direction of 0 accepts every corner. Otherwise any one of these is enough: bit 8
            // accepts a corner with smaller X than the query, bit 4 larger Y, bit 2 larger X and
            // bit 1 smaller Y.
            if (direction == 0 ||
                (pMin.X < xx && (direction & 8) == 8) || //it is on the right direction if direction has the bit for right
                (pMin.Y > yy && (direction & 4) == 4) || //it is on the right direction if direction has the bit for above
                (pMin.X > xx && (direction & 2) == 2) || // it is on the right direction if direction has the bit for left
                (pMin.Y < yy && (direction & 1) == 1))  //it is on the right direction if direction has the bit for below
            {
                ignorePoint = false;
            }

            // Values above 0x0F can reject the corner again: bits 128, 64, 32 and 16 reject
            // smaller X, larger Y, larger X and smaller Y. pMin and pMax hold the same point, so
            // each pair of tests checks one coordinate.
            if ((direction > 0x0F) && //not one of the other directions
                (((pMin.X < xx || pMax.X < xx) && (direction & 128) == 128) || //it is still not on the right direction if direction has the bit for right above
                 ((pMin.Y > yy || pMax.Y > yy) && (direction & 64) == 64) || //it is still not on the right direction if direction has the bit for left above
                 ((pMin.X > xx || pMax.X > xx) && (direction & 32) == 32) || // it is still not on the right direction if direction has the bit for left below
                 ((pMin.Y < yy || pMax.Y < yy) && (direction & 16) == 16))  //it is still not on the right direction if direction has the bit for right below
                )
            {
                ignorePoint = true;
            }


            // A corner is skipped when its item's category has any bit outside types, for example
            // category 5 with types 4.
            if ((types != 0 && (StoredData.Category & types) != (this.StoredData.Category)))
            {
                ignorePoint = true;
            }
            // A subtree is entered when its region may hold a point nearer than the best so far;
            // the best found on the left bounds the search on the right.
            if (this.ControlledRegion.GetDistanceFrom(new Point(xx, yy)) < currentMinDist)
            {
                DistNode Minleft = null;
                DistNode Minright = null;
                // An ignored corner does not tighten the bound, though its subtrees are still
                // searched.
                double best = ignorePoint ? currentMinDist : Math.Min(dist, currentMinDist);

                if (Left != null)
                {
                    Minleft = Left.FindRegionNode(xx, yy, best, direction, types);
                    if (Minleft != null)
                        best = Math.Min(best, Minleft.Distance);
                }
                if (Right != null)
                {
                    Minright = Right.FindRegionNode(xx, yy, best, direction, types);
                }
                if (dist == double.MaxValue)
                    return null;

                DistNode nodeMin = new DistNode();
                nodeMin.Distance = ignorePoint ? double.MaxValue : dist;
                nodeMin.Node = this;
                // Children replace this node only with a strictly smaller distance. Right is
                // compared first, then left against the winner, so ties keep this node, and an
                // equal right result beats the left one.
                if (Minright != null && Minright.Distance < nodeMin.Distance)
                {
                    nodeMin = Minright;
                }
                if (Minleft != null && Minleft.Distance < nodeMin.Distance)
                {
                    nodeMin = Minleft;
                }

                return nodeMin;
            }
            return null;
        }

        /// <summary>
        /// Recalculates the controlled regions of the children and the
        /// bounding region of this subtree
        /// </summary>
        internal void RecalculateRegion()
        {
            // This node's own ControlledRegion must already be correct, since the children's
            // regions are cut from it at this node's current corner. Each child's existing
            // rectangle is changed in place, so every child must already have one.
            Point pt = RepresentingPoint;
            // Rebuilt outward from the node's own box, so boxes of nodes no longer in the subtree
            // drop out.
            this.BoundingRegion = this.StoredData.GetBoundingBox();
            if (Left != null)
            {
                Left.Depth = this.Depth + 1;
                if (Depth % HilbertTree.Dimensions == 0)
                {
                    Left.ControlledRegion.R = pt.X;
                    Left.ControlledRegion.L = ControlledRegion.L;
                    Left.ControlledRegion.T = ControlledRegion.T;
                    Left.ControlledRegion.B = ControlledRegion.B;
                }
                else
                {
                    Left.ControlledRegion.B = pt.Y;
                    Left.ControlledRegion.L = ControlledRegion.L;
                    Left.ControlledRegion.T = ControlledRegion.T;
                    Left.ControlledRegion.R = ControlledRegion.R;
                }
                Left.RecalculateRegion();
                // Widens by the child's box only after the child has rebuilt its own.
                BoundingRegion = new ComputationalRectangle(Math.Min(BoundingRegion.L, Left.BoundingRegion.L), Math.Min(BoundingRegion.T, Left.BoundingRegion.T),
                    Math.Max(BoundingRegion.R, Left.BoundingRegion.R), Math.Max(BoundingRegion.B, Left.BoundingRegion.B));
            }
            if (Right != null)
            {
                Right.Depth = this.Depth + 1;
                if (Depth % HilbertTree.Dimensions == 0)
                {
                    Right.ControlledRegion.L = pt.X;
                    Right.ControlledRegion.R = ControlledRegion.R;
                    Right.ControlledRegion.T = ControlledRegion.T;
                    Right.ControlledRegion.B = ControlledRegion.B;
                }
                else
                {
                    Right.ControlledRegion.T = pt.Y;
                    Right.ControlledRegion.L = ControlledRegion.L;
                    Right.ControlledRegion.B = ControlledRegion.B;
                    Right.ControlledRegion.R = ControlledRegion.R;
                }
                Right.RecalculateRegion();
                BoundingRegion = new ComputationalRectangle(Math.Min(BoundingRegion.L, Right.BoundingRegion.L), Math.Min(BoundingRegion.T, Right.BoundingRegion.T),
                    Math.Max(BoundingRegion.R, Right.BoundingRegion.R), Math.Max(BoundingRegion.B, Right.BoundingRegion.B));
            }
        }
    }
}
