/*
 * Builds and searches a binary tree that splits the plane at one corner point of each stored
 * item's bounding box. A node splits on X when Depth modulo HilbertTree.Dimensions is zero and on
 * Y otherwise. Insert walks down to a free child slot and gives the new node the part of its
 * parent's ControlledRegion on its side of the split. As the recursion unwinds, it widens
 * BoundingRegion on each node along the path. FindNearest runs a pruned depth-first search
 * filtered by direction and category bits. RecalculateRegion rebuilds depths, controlled regions
 * and bounding boxes top-down after item boxes change.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace telnelor.GeometryWpf
{
    internal class Node
    {
        #region properties
        /// <summary>
        /// The item whose bounding box gives this node its split point and its own part of
        /// BoundingRegion; searches read its Category.
        /// </summary>
        internal IHilbertTreeNode StoredData;
        /// <summary>
        /// Union of the bounding boxes of this node's item and every item below it; Insert and
        /// RecalculateRegion rebuild it as their recursion returns.
        /// </summary>
        public ComputationalRectangle BoundingRegion 
        {
            get { return _b; }
            set 
            { 
                _b = value;
            }
        }
        /// <summary>
        /// The cell of the plane handed to this subtree by the splits above it, which the search
        /// measures against for pruning. It is null until a parent's Insert sets it, so the node
        /// that Insert is first called on needs it set beforehand, because children copy its edges.
        /// </summary>
        internal ComputationalRectangle ControlledRegion;
        /// <summary>
        /// Starts inverted, with L and T at double.MaxValue and R and B at double.MinValue, so the
        /// first Min/Max merge with a real box yields that box: Min(MaxValue, 5) is 5.
        /// </summary>
        private ComputationalRectangle _b = new ComputationalRectangle(double.MaxValue, double.MaxValue, double.MinValue, double.MinValue);
        private Point? _representingPoint;
        /// <summary>
        /// A corner of StoredData's bounding box chosen by LowAndHigh, computed on first read and
        /// cached after that. Low Y maps to T and high Y to B, so LowXHighY on a box with L=1, T=2,
        /// R=6, B=9 gives (1, 9).
        /// </summary>
        internal Point RepresentingPoint
        {
            get
            {
                if (!_representingPoint.HasValue)
                {
                    ComputationalRectangle r = StoredData.GetBoundingBox();

                    double x = 0; double y = 0;

                    switch (LowAndHigh)
                    {
                        case LowAndHighCombination.LowXLowY:
                            x = r.L;
                            y = r.T;
                            break;
                        case LowAndHighCombination.LowXHighY:
                            x = r.L;
                            y = r.B;
                            break;
                        case LowAndHighCombination.HighXLowY:
                            x = r.R;
                            y = r.T;
                            break;
                        case LowAndHighCombination.HighXHighY:
                            x = r.R;
                            y = r.B;
                            break;
                    }

                    _representingPoint = new Point(x, y);
                }
                return _representingPoint.Value;
            }
        }


        /// <summary>
        /// Left holds points at or below this node's split coordinate on the split axis, and Right
        /// holds those above it.
        /// </summary>
        internal Node Left;
        internal Node Right;
        /// <summary>
        /// Set to the parent's depth plus one by Insert and RecalculateRegion, so a node never
        /// placed under another keeps 0. Depth modulo HilbertTree.Dimensions picks the split axis.
        /// </summary>
        internal int Depth;
        internal readonly LowAndHighCombination LowAndHigh;
        #endregion

        private Node()
        {
        }

        /// <summary>
        /// Leaves ControlledRegion null and Depth 0; a parent's Insert fills both when this node is
        /// placed under it.
        /// </summary>
        internal Node(IHilbertTreeNode data, LowAndHighCombination lowAndHigh)
        {
            this.StoredData = data;
            this.LowAndHigh = lowAndHigh;
        }

        #region methods
        internal bool IsLeaf()
        {
            return this.Left == null && this.Right == null;
        }

        /// <summary>
        /// Clears links post-order, so each node of the subtree drops its item, children and
        /// controlled region before its parent does.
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
        /// Adds items pre-order; the set's equality collapses repeated items to one entry.
        /// </summary>
        internal void Report(ref HashSet<IHilbertTreeNode> ret)
        {
            ret.Add(this.StoredData);

            if (this.Left != null)
                this.Left.Report(ref ret);

            if (this.Right != null)
                this.Right.Report(ref ret);
        }

        /// <summary>
        /// Ties go Left because the test is &lt;=. For an X split at representing point (10, 4), a
        /// new point (7, 9) goes Left. If Left is empty, the new node's ControlledRegion keeps this
        /// node's L, T and B, with R set to 10.
        /// </summary>
        internal void Insert(Node newNode)
        {
            Point current = this.RepresentingPoint;
            Point pt = newNode.RepresentingPoint;

            // RecalculateRegion uses the same axis rule, so the children it rebuilds stay on the
            // same side as Insert put them.
            if (this.Depth % HilbertTree.Dimensions == 0)
            {
                if (pt.X <= current.X)
                {
                    if (this.Left == null)
                    {
                        this.Left = newNode;
                        newNode.Depth = this.Depth + 1;
                        newNode.ControlledRegion = new ComputationalRectangle(this.ControlledRegion.L, this.ControlledRegion.T, current.X, this.ControlledRegion.B);
                        // The new leaf's box is set before the recursion returns, so the merge at
                        // every ancestor sees it.
                        newNode.BoundingRegion = newNode.StoredData.GetBoundingBox();
                    }
                    else
                    {
                        this.Left.Insert(newNode);
                    }
                }
                else
                {
                    if (this.Right == null)
                    {
                        this.Right = newNode;
                        newNode.Depth = this.Depth + 1;
                        newNode.ControlledRegion = new ComputationalRectangle(current.X, this.ControlledRegion.T, this.ControlledRegion.R, this.ControlledRegion.B);
                        newNode.BoundingRegion = newNode.StoredData.GetBoundingBox();
                    }
                    else
                    {
                        this.Right.Insert(newNode);
                    }
                }
            }
            else
            {            
                // For a Y split, Left gets ControlledRegion with B moved to the split coordinate,
                // and Right gets it with T moved there.
                if (pt.Y <= current.Y)
                {
                    if (this.Left == null)
                    {
                        this.Left = newNode;
                        newNode.Depth = this.Depth + 1;
                        newNode.ControlledRegion = new ComputationalRectangle(this.ControlledRegion.L, this.ControlledRegion.T, this.ControlledRegion.R, current.Y);
                        newNode.BoundingRegion = newNode.StoredData.GetBoundingBox();
                    }
                    else
                    {
                        this.Left.Insert(newNode);
                    }
                }
                else
                {
                    if (this.Right == null)
                    {
                        this.Right = newNode;
                        newNode.Depth = this.Depth + 1;
                        newNode.ControlledRegion = new ComputationalRectangle(this.ControlledRegion.L, current.Y, this.ControlledRegion.R, this.ControlledRegion.B);
                        newNode.BoundingRegion = newNode.StoredData.GetBoundingBox();
                    }
                    else
                    {
                        this.Right.Insert(newNode);
                    }
                }
            }

            // Runs at each level as the recursion unwinds, so each ancestor on the insertion path
            // grows to enclose the new item's box.
            this.BoundingRegion = new ComputationalRectangle(
                Math.Min(this.BoundingRegion.L, newNode.BoundingRegion.L),
                Math.Min(this.BoundingRegion.T, newNode.BoundingRegion.T),
                Math.Max(this.BoundingRegion.R, newNode.BoundingRegion.R),
                Math.Max(this.BoundingRegion.B, newNode.BoundingRegion.B));
        }

        /// <summary>
        /// Starts the bound at double.MaxValue and returns null in three cases: no result, a result
        /// still at MaxValue (every candidate was ignored by direction or category), or a result
        /// farther than range. A result exactly at range is returned.
        /// </summary>
        internal IHilbertTreeNode FindNearest(double xx, double yy, double range, int direction, int types)
        {
            DistanceNode n = this.FindRegionNode(xx, yy, double.MaxValue, direction, types);

            if (n == null) return null;
            if (Math.Abs(n.Distance - double.MaxValue) < double.Epsilon) return null;
            if (n.Distance > range) return null;

            return n.Node.StoredData;
        }

        /// <summary>
        /// Returns the nearest non-ignored node in this subtree, or null when the subtree is
        /// pruned. Ignored nodes still have their children searched; only their own candidacy is
        /// dropped.
        /// </summary>
        private DistanceNode FindRegionNode(double xx, double yy, double currentMinDist, int direction, int types)
        {
            double d; 

            // ignore starts true and is cleared by the direction test. The diagonal veto or the
            // category filter may set it again. A node passes the category filter only when all
            // its Category bits lie within types: Category 6 with types 4 gives 4, not 6, so it is
            // ignored. Category 0 always passes, and types 0 turns the filter off.
            bool ignore = true;

            Point representingPoint = this.RepresentingPoint;

            double dx = Math.Pow(xx - representingPoint.X, 2);
            double dy = Math.Pow(yy - representingPoint.Y, 2);
            // Euclidean distance from the query point to this node's representing point.
            d = Math.Sqrt(dx + dy);

            // Bits 8, 4, 2 and 1 admit points whose X is smaller, Y greater, X greater or Y
            // smaller than the query's. Any matching bit admits the node, direction 0 admits every
            // node, and a point level with the query on an axis is not admitted by that axis's
            // bits.
            if (direction == 0)
                ignore = false;
            else if (representingPoint.X < xx && (direction & 8) == 8)
                ignore = false;
            else if (representingPoint.Y > yy && (direction & 4) == 4)
                ignore = false;
            else if (representingPoint.X > xx && (direction & 2) == 2)
                ignore = false;
            else if (representingPoint.Y < yy && (direction & 1) == 1)
                ignore = false;

            //extending for the directions which are not along the axis
            if (direction > 15)
            {
                // Bits 128, 64, 32 and 16 then veto the same four sides. With direction 8|16 and
                // query (4, 2), point (3, 5) is kept and (3, 1) is ignored.
                if (representingPoint.X < xx && (direction & 128) == 128)
                    ignore = true;
                else if (representingPoint.Y > yy && (direction & 64) == 64)
                    ignore = true;
                else if (representingPoint.X > xx && (direction & 32) == 32)
                    ignore = true;
                else if (representingPoint.Y < yy && (direction & 16) == 16)
                    ignore = true;
            }

            // check with types
            if (types != 0 && (StoredData.Category & types) != StoredData.Category) ignore = true;

            // A subtree is searched only if its region may hold a point nearer than the best so
            // far; the best found on the left bounds the search on the right.
            if (this.ControlledRegion.GetDistanceFrom(new Point(xx, yy)) < currentMinDist)
            {
                DistanceNode left = null; DistanceNode right = null;
                // The bound passed to Left includes this node's own distance when it is a
                // candidate. Left's result then tightens the bound for Right.
                double best = ignore ? currentMinDist : Math.Min(d, currentMinDist);
                if (this.Left != null)
                    left = this.Left.FindRegionNode(xx, yy, best, direction, types);
                if (left != null)
                    best = Math.Min(best, left.Distance);
                if (this.Right != null)
                    right = this.Right.FindRegionNode(xx, yy, best, direction, types);

                if (Math.Abs(d - double.MaxValue) < double.Epsilon) return null;

                DistanceNode me = new DistanceNode();
                // An ignored node stays in the comparison at MaxValue, so any child result with a
                // finite distance replaces it.
                me.Distance = ignore ? double.MaxValue : d; // distance
                me.Node = this; // the node

                // Children replace this node only when strictly nearer, and Right is compared
                // before Left, so ties favour this node, then Right: own 5, Right 3 and Left 3
                // returns Right.
                if (right != null && right.Distance < me.Distance)
                    me = right;
                if (left != null && left.Distance < me.Distance)
                    me = left;

                return me;
            }
            else
                return null;
        }

        // used for the occasions whenever the boundaries change
        internal void RecalculateRegion()
        {
            // Works top-down: each child's ControlledRegion is rewritten from this node's region
            // and split point before the child recurses. This node's BoundingRegion is then
            // rebuilt from its own box plus each child's rebuilt box.
            Point representingPoint = this.RepresentingPoint;

            // Reset to the item's current box so extents from earlier boxes are dropped before the
            // children's boxes are merged back in.
            this.BoundingRegion = this.StoredData.GetBoundingBox();

            if (this.Left != null)
            {
                this.Left.Depth = this.Depth + 1;
                if (this.Depth % HilbertTree.Dimensions == 0)
                {
                    // Edits the child's existing rectangle rather than creating one, so it must
                    // already exist, as it does for any node placed by Insert. An X split moves
                    // only R to the split coordinate and copies the other edges.
                    this.Left.ControlledRegion.R = representingPoint.X;
                    this.Left.ControlledRegion.L = this.ControlledRegion.L;
                    this.Left.ControlledRegion.T = this.ControlledRegion.T;
                    this.Left.ControlledRegion.B = this.ControlledRegion.B;
                }
                else
                {
                    // A Y split moves the left child's B to the split coordinate.
                    this.Left.ControlledRegion.B = representingPoint.Y;
                    this.Left.ControlledRegion.L = this.ControlledRegion.L;
                    this.Left.ControlledRegion.T = this.ControlledRegion.T;
                    this.Left.ControlledRegion.R = this.ControlledRegion.R;
                }

                this.Left.RecalculateRegion();

                // Merged only after the child's own recursion, so its box already covers its whole
                // subtree.
                this.BoundingRegion = new ComputationalRectangle(
                    Math.Min(this.BoundingRegion.L, this.Left.BoundingRegion.L),
                    Math.Min(this.BoundingRegion.T, this.Left.BoundingRegion.T),
                    Math.Max(this.BoundingRegion.R, this.Left.BoundingRegion.R),
                    Math.Max(this.BoundingRegion.B, this.Left.BoundingRegion.B));
            }

            if (this.Right != null)
            {
                this.Right.Depth = this.Depth + 1;
                if (this.Depth % HilbertTree.Dimensions == 0)
                {
                    // The right child's L moves to the split coordinate on an X split.
                    this.Right.ControlledRegion.L = representingPoint.X;
                    this.Right.ControlledRegion.R = this.ControlledRegion.R;
                    this.Right.ControlledRegion.T = this.ControlledRegion.T;
                    this.Right.ControlledRegion.B = this.ControlledRegion.B;
                }
                else
                {
                    // On a Y split, the right child's T moves to the split coordinate.
                    this.Right.ControlledRegion.T = representingPoint.Y;
                    this.Right.ControlledRegion.L = this.ControlledRegion.L;
                    this.Right.ControlledRegion.B = this.ControlledRegion.B;
                    this.Right.ControlledRegion.R = this.ControlledRegion.R;
                }

                this.Right.RecalculateRegion();

                this.BoundingRegion = new ComputationalRectangle(
                    Math.Min(this.BoundingRegion.L, this.Right.BoundingRegion.L),
                    Math.Min(this.BoundingRegion.T, this.Right.BoundingRegion.T),
                    Math.Max(this.BoundingRegion.R, this.Right.BoundingRegion.R),
                    Math.Max(this.BoundingRegion.B, this.Right.BoundingRegion.B));
            }
        }
        #endregion

        /// <summary>
        /// Selects which bounding-box corner becomes a node's split point: the 2 bit means high X
        /// (R) and the 1 bit means high Y (B).
        /// </summary>
        internal enum LowAndHighCombination
        {
            LowXLowY = 0,
            LowXHighY = 1,
            HighXLowY = 2,
            HighXHighY = 3,
        }
    }
}
