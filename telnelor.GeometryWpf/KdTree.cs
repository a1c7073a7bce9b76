/*
 * Keeps IHilbertTreeNode items in a two-dimensional k-d tree keyed on each item's CenterX and
 * CenterY, splitting on X at even depths and on Y at odd depths. KdTree owns the root KdNode and
 * forwards insertion, removal, shape range queries and nearest-point lookups to it. Each KdNode
 * also holds the rectangle of the plane its subtree lies in, which both searches use to skip whole
 * subtrees. Trees built through KdTree start from the first item with a root rectangle spanning
 * the Int32 range and insert the rest one by one, so input order sets the shape, while BuildKdTree
 * splits at medians of sorted copies. Removal refills the emptied slot from below and then pushes
 * rectangles down again with RecalcuateRegion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace telnelor.GeometryWpf
{
    public class KdNode
    {

        public IHilbertTreeNode StoredNode;
        /// <summary>
        /// Depth parity picks the split axis: even splits on X, odd on Y; a child gets Depth + 1
        /// when it is attached.
        /// </summary>
        internal int Depth;
        internal KdNode Left, Right;
        /// <summary>
        /// Cell of the plane this subtree lies in, cut out by the splits of its ancestors; range
        /// and nearest searches prune on it.
        /// </summary>
        internal ComputationalRectangle BoundingRegion;
        /// <summary>
        /// Copied from the item's center when the node is built; delete overwrites it when the node
        /// takes over another item.
        /// </summary>
        internal Point RepresentedPoint;

        /// <summary>
        /// Rebuilds the children's rectangles from this node's rectangle, cut at RepresentedPoint
        /// along this node's axis, then recurses. The children's existing rectangle objects are
        /// edited in place, so each child must already have one. Example: at depth 0 with point (4,
        /// 7) and cell L = 0, R = 10, the left child gets R = 4 and the right child L = 4, each
        /// keeping the other edges.
        /// </summary>
        internal void RecalcuateRegion()
        {
            if (Left != null)
            {
                if (Depth % KdTree.Dimensions == 0)
                {
                    Left.BoundingRegion.R = RepresentedPoint.X;
                    Left.BoundingRegion.L = BoundingRegion.L;
                    Left.BoundingRegion.T = BoundingRegion.T;
                    Left.BoundingRegion.B = BoundingRegion.B;
                }
                else
                {
                    Left.BoundingRegion.B = RepresentedPoint.Y;
                    Left.BoundingRegion.L = BoundingRegion.L;
                    Left.BoundingRegion.T = BoundingRegion.T;
                    Left.BoundingRegion.R = BoundingRegion.R;
                }
                Left.RecalcuateRegion();
            }
            if (Right != null)
            {
                if (Depth % KdTree.Dimensions == 0)
                {
                    Right.BoundingRegion.L = RepresentedPoint.X;
                    Right.BoundingRegion.R = BoundingRegion.R;
                    Right.BoundingRegion.T = BoundingRegion.T;
                    Right.BoundingRegion.B = BoundingRegion.B;
                }
                else
                {
                    Right.BoundingRegion.T = RepresentedPoint.Y;
                    Right.BoundingRegion.L = BoundingRegion.L;
                    Right.BoundingRegion.B = BoundingRegion.B;
                    Right.BoundingRegion.R = BoundingRegion.R;
                }
                Right.RecalcuateRegion();
            }
        }

        /// <summary>
        /// Clears the links of the whole subtree bottom-up, so the nodes no longer reference items
        /// or each other.
        /// </summary>
        internal void Destroy()
        {
            if (Left != null)
                Left.Destroy();
            if (Right != null)
                Right.Destroy();
            StoredNode = null;
            Left = null;
            Right = null;
            BoundingRegion = null;

        }

        internal bool isLeaf()
        {
            return Left == null && Right == null;
        }

        /// <summary>
        /// Depth starts at 0 and the rectangle at null; Insert and BuildKdTree set both when
        /// attaching a node, and KdTree sets the root's rectangle.
        /// </summary>
        internal KdNode(IHilbertTreeNode mo)
        {
            StoredNode = mo;
            RepresentedPoint = new Point(mo.CenterX, mo.CenterY);
        }

        /// <summary>
        /// Adds this node and then every descendant in pre-order; used when a query shape holds a
        /// whole cell.
        /// </summary>
        internal void Report(ref List<KdNode> ret)
        {
            ret.Add(this);
            if (this.Left != null)
                Left.Report(ref ret);
            if (this.Right != null)
                Right.Report(ref ret);
        }

        /// <summary>
        /// Searches with no starting bound and returns the nearest item only if its distance is at
        /// most range; a distance exactly equal to range is still returned.
        /// </summary>
        internal IHilbertTreeNode FindNearest(double xx, double yy, double range)
        {
            DistNodeKd found = FindRegionNode(xx, yy, double.MaxValue);
            if (found == null)
                return null;
            if (found.Distance > range)
                return null;

            return found.Node.StoredNode;
        }

        internal void Insert(IHilbertTreeNode mo)
        {
            Insert(new KdNode(mo));
        }

        /// <summary>
        /// Walks down like a binary search tree, comparing X at even depths and Y at odd ones, with
        /// equal coordinates going left, and attaches the node at the first empty child. The new
        /// child's rectangle is this cell cut at this node's coordinate, e.g. a left child under an
        /// X split at 4 gets this cell with R = 4.
        /// </summary>
        private void Insert(KdNode node)
        {
            if (Depth % 2 == 0)
            {
                if (node.RepresentedPoint.X <= RepresentedPoint.X)
                {
                    if (Left == null)
                    {
                        Left = node;
                        node.Depth = Depth + 1;
                        node.BoundingRegion = new ComputationalRectangle(BoundingRegion.L, BoundingRegion.T,
                            RepresentedPoint.X, BoundingRegion.B);
                    }
                    else
                        Left.Insert(node);
                }
                else
                {
                    if (Right == null)
                    {
                        Right = node;
                        node.Depth = Depth + 1;
                        node.BoundingRegion = new ComputationalRectangle(RepresentedPoint.X, BoundingRegion.T,
                            BoundingRegion.R, BoundingRegion.B);

                    }
                    else
                        Right.Insert(node);
                }
            }

            else
            {

                if (node.RepresentedPoint.Y <= RepresentedPoint.Y)
                {
                    if (Left == null)
                    {
                        Left = node;
                        node.Depth = Depth + 1;
                        node.BoundingRegion = new ComputationalRectangle(BoundingRegion.L, BoundingRegion.T,
                            BoundingRegion.R, RepresentedPoint.Y);
                    }
                    else
                        Left.Insert(node);
                }
                else
                {
                    if (Right == null)
                    {
                        Right = node;
                        node.Depth = Depth + 1;
                        node.BoundingRegion = new ComputationalRectangle(BoundingRegion.L, RepresentedPoint.Y,
                            BoundingRegion.R, BoundingRegion.B);

                    }
                    else
                        Right.Insert(node);
                }
            }
        }

        /// <summary>
        /// Returns the closest node in this subtree, or null when this subtree is pruned. A subtree
        /// is explored only if its region may hold a point closer than distact.
        /// </summary>
        private DistNodeKd FindRegionNode(double xx, double yy, double distact)
        {
            // Euclidean distance from the query to this node's point: a query at (3, 4) and a
            // point at (0, 0) give sqrt(9 + 16) = 5.
            double cur = double.MaxValue; ;

            double dx = Math.Pow((xx - this.RepresentedPoint.X), 2);
            double dy = Math.Pow((yy - this.RepresentedPoint.Y), 2);
            cur = Math.Sqrt(dx + dy);
            // The branch is explored when its region may hold a point nearer than distact; the
            // best found on the left bounds the search on the right.
            if (this.BoundingRegion.GetDistanceFrom(new Point(xx, yy)) < distact)
            {
                
                DistNodeKd leftnode = null;
                DistNodeKd rightnode = null;
                // The bound handed to the children never exceeds this node's own distance, so they
                // only need to beat the best known so far.
                double best = Math.Min(cur, distact);

                if (Left != null)
                {
                    leftnode = Left.FindRegionNode(xx, yy, best);
                    if (leftnode != null)
                        best = Math.Min(best, leftnode.Distance);
                }
                if (Right != null)
                {
                    rightnode = Right.FindRegionNode(xx, yy, best);
                }
                if (cur == double.MaxValue)
                    return null;
                // Picks the closest of this node, the right result and the left result; ties keep
                // this node, and equal left and right results keep the right one, since the left
                // must be strictly closer.
                DistNodeKd retnode = new DistNodeKd();
                retnode.Distance = cur;
                retnode.Node = this;
                if (rightnode != null)
                {
                    if (rightnode.Distance < retnode.Distance)
                        retnode = rightnode;
                }
                if (leftnode != null)
                {
                    if (leftnode.Distance < retnode.Distance)
                        retnode = leftnode;
                }
                return retnode;
            }
            // Reached when the cell is at least distact away, so the caller keeps its own best.
            return null;

        }

        /// <summary>
        /// Collects into ret the nodes whose points range contains. A leaf is tested by its point;
        /// for an inner node the cell is compared with the shape: a cell wholly inside adds the
        /// entire subtree without testing points, an intersecting cell recurses into both children
        /// and then tests the node itself, and any other result adds nothing.
        /// </summary>
        internal static void SearchKDTree(KdNode v, ComputationalShape range, List<KdNode> ret)
        {
            if (v == null || range == null)
                return;
            if (v.isLeaf())
            {
                if (range.Contains(v.RepresentedPoint))
                {
                    ret.Add(v);
                }
            }
            else
            {
                var vstatus = range.Contains(v.BoundingRegion);
                if (vstatus == ShapeOverlapping.Contains)
                {
                    v.Report(ref ret);
                }
                else if (vstatus == ShapeOverlapping.Intersects)
                {
                    SearchKDTree(v.Left, range, ret);
                    SearchKDTree(v.Right, range, ret);

                    if (range.Contains(v.RepresentedPoint))
                        ret.Add(v);
                }
            }

        }


        /// <summary>
        /// Sorts waypoints[start, start + length) in place by CenterX when dim is 0 and by CenterY
        /// otherwise, halving and merging; equal keys keep their original order.
        /// </summary>
        private static void MergeSort(ref List<IHilbertTreeNode> waypoints, int dim, int start, int length)
        {
            if (length <= 1)
                return;
            int half = length / 2;
            MergeSort(ref waypoints, dim, start, half);
            MergeSort(ref waypoints, dim, start + half, length - half);
            Merge(ref waypoints, dim, start, start + half, start + length);
        }

        /// <summary>
        /// Merges two adjacent sorted runs inside the list: when the right head is smaller it is
        /// pulled out and inserted at the left cursor, shifting the left run one place, so middle
        /// and right advance together. Example: [1, 3 | 2] keeps 1, then moves 2 before 3 to give
        /// [1, 2, 3]. Once either run is used up, the rest is already in place.
        /// </summary>
        private static void Merge(ref List<IHilbertTreeNode> waypoints, int dim, int start, int middle, int end)
        {
            int left = start;
            int right = middle;
            while (left < middle && right < end)
            {
                IHilbertTreeNode leftItem = waypoints[left];
                IHilbertTreeNode rightItem = waypoints[right];
                double leftValue = dim == 0 ? leftItem.CenterX : leftItem.CenterY;
                double rightValue = dim == 0 ? rightItem.CenterX : rightItem.CenterY;
                if (leftValue <= rightValue)
                {
                    left++;
                }
                else
                {
                    waypoints.RemoveAt(right);
                    waypoints.Insert(left, rightItem);
                    left++;
                    middle++;
                    right++;
                }
            }
        }
        /// <summary>
        /// Builds a subtree by medians: the item at index Count / 2 in sorted order becomes the
        /// node, items before it form the left subtree and items after it the right, and each side
        /// gets regionSpanned cut at the median's coordinate. Example: five items make the third
        /// the node with two per side; two items give one left child and no right child.
        /// </summary>
        internal static KdNode BuildKdTree(ref List<IHilbertTreeNode> waypoints, int depth, ComputationalRectangle regionSpanned)
        {

            // An empty list yields no child; a single item becomes a leaf holding the whole
            // region.
            if (waypoints.Count == 0)
                return null;
            if (waypoints.Count == 1)
                return new KdNode(waypoints[0]) {Depth = depth, BoundingRegion = regionSpanned};

            int median = waypoints.Count / 2;
            IHilbertTreeNode medianItem = null;
     
            List<IHilbertTreeNode> left;
            List<IHilbertTreeNode> right;
            ComputationalRectangle leftR, rightR;
            
            if (depth % 2 == 0)
            {
                // Sorting runs on a GetRange copy, so the caller's list keeps its order.
                List<IHilbertTreeNode> sortedList = waypoints.GetRange(0, waypoints.Count);
                MergeSort(ref sortedList, 0, 0, waypoints.Count);

                medianItem = sortedList[median];
                left = sortedList.GetRange(0, median);
                right = sortedList.GetRange(median + 1, waypoints.Count - median - 1);
                leftR = new ComputationalRectangle(regionSpanned.L, regionSpanned.T, medianItem.CenterX, regionSpanned.B);
                rightR = new ComputationalRectangle(medianItem.CenterX, regionSpanned.T, regionSpanned.R, regionSpanned.B);
             
            }
            else
            {
                List<IHilbertTreeNode> sortedList = waypoints.GetRange(0, waypoints.Count);
                MergeSort(ref sortedList, 1, 0, waypoints.Count);

                medianItem = sortedList[median];
                left = sortedList.GetRange(0, median);
                right = sortedList.GetRange(median + 1, waypoints.Count - median - 1);
                leftR = new ComputationalRectangle(regionSpanned.L, regionSpanned.T, regionSpanned.R, medianItem.CenterY);
                rightR = new ComputationalRectangle(regionSpanned.L, medianItem.CenterY, regionSpanned.R, regionSpanned.B);
                
            }

            return new KdNode(medianItem) { Depth = depth, BoundingRegion = regionSpanned,  Left = BuildKdTree(ref left, depth + 1, leftR), Right  = BuildKdTree(ref right, depth + 1, rightR) };
        }
                
    }
	/// <summary>
	/// Entry point for every operation: each starts at RootNode on axis 0, and an empty tree has a
	/// null root.
	/// </summary>
	public class KdTree
    {
        private KdNode RootNode;
        // Set by delete when it meets mo itself, so RemoveNode can tell whether it was there.
        private bool _removed;

		public KdNode GetRoot()
		{ 
			return RootNode;
		}
        public KdTree() { }
        /// <summary>
        /// Removes mo, found by reference, from the subtree at t, where cd is the split axis at t's
        /// depth. The removed slot is refilled with the maximum along cd from the left subtree, or
        /// else from the right subtree, which then moves to the left. The replacement's original
        /// node is then deleted recursively. bfound is true inside those recursive calls, so
        /// regions are recalculated once, at the topmost replaced node.
        /// </summary>
        private KdNode delete(IHilbertTreeNode mo, KdNode t, int cd, bool bfound)
        {
            if (t == null)
                return null;

            // Items are matched by reference, and the walk below follows mo's coordinates, so mo
            // must still have the center it had when inserted to be found.
            if (mo == t.StoredNode)
            {
                if (!bfound)
                    _removed = true;
                // Insert sends equal coordinates to the left, so the replacement is the largest
                // along cd: from the left subtree, or else from the right subtree, which then
                // moves to the left. Every remaining point is then <= the node's value.
                KdNode subtree = t.Left ?? t.Right;
                // A leaf is simply dropped: returning null clears the parent's link to it.
                if (subtree == null)
                    return null;
                // cd is this node's axis and (cd + 1) % Dimensions the axis of the subtree's root,
                // which FindMaximum needs to know where it may skip a side.
                KdNode tmp = FindMaximum(subtree, cd, (cd + 1) % Dimensions);
                t.StoredNode = tmp.StoredNode;
                t.RepresentedPoint = tmp.RepresentedPoint;
                // With no left subtree the right one becomes the new left, so the right link is
                // cleared; otherwise the right subtree stays.
                t.Right = t.Left == null ? null : t.Right;
                // The replacement's item now sits here as well, so its old node is deleted from
                // the subtree it came from; passing true leaves _removed and the region update to
                // this outer call.
                t.Left = delete(t.StoredNode, subtree, (cd + 1) % Dimensions, true);
                // This node's point changed, and its children's cells are cut at that point, so
                // they are rebuilt down the whole subtree.
                if (!bfound)
                    t.RecalcuateRegion();
            }

            else if (cd == 0)
            {
                // Same path as Insert: equal coordinates lead left.
                if (mo.CenterX <= t.RepresentedPoint.X)
                {
                    t.Left = delete(mo, t.Left, (cd + 1) % Dimensions, bfound);
                }
                else
                {
                    t.Right = delete(mo, t.Right, (cd + 1) % Dimensions, bfound);
                }


            }
            else
            {
                if (mo.CenterY <= t.RepresentedPoint.Y)
                {
                    t.Left = delete(mo, t.Left, (cd + 1) % Dimensions, bfound);
                }
                else
                {
                    t.Right = delete(mo, t.Right, (cd + 1) % Dimensions, bfound);
                }
            }

            // When mo is not found the walk ends at a null child and each link is reassigned to
            // what it already was, so the tree is unchanged.
            return t;
        }
        /// <summary>
        /// Number of axes; the axis is cycled with (cd + 1) % Dimensions here and chosen with Depth
        /// % Dimensions in RecalcuateRegion.
        /// </summary>
        public static int Dimensions = 2;
        /// <summary>
        /// Finds the node with the largest coordinate on axis i within subtree t. Where t splits on
        /// i, a larger node can only lie on the right; otherwise both sides must be searched.
        /// </summary>
        private KdNode FindMaximum(KdNode t, int i, int cd)
        {
            if (t == null)
                return null;
            KdNode best = t;
            // A child only wins when strictly larger, so ties keep the node found first. Example:
            // with i = 0 and t at X 5 splitting on X, only the right subtree is searched, and a
            // right node at X 9 is returned.
            foreach (var child in cd == i ? new[] { t.Right } : new[] { t.Left, t.Right })
            {
                KdNode found = FindMaximum(child, i, (cd + 1) % Dimensions);
                if (found != null && (i == 0 ? found.RepresentedPoint.X > best.RepresentedPoint.X : found.RepresentedPoint.Y > best.RepresentedPoint.Y))
                    best = found;
            }
            return best;
        }

        /// <summary>
        /// Mirror of FindMaximum: where t splits on axis i the smallest lies down the left, and a
        /// node with no left child is itself the minimum; otherwise t and the minima of both
        /// subtrees go to Minimum.
        /// </summary>
        private KdNode FindMinimum(KdNode t, int i, int cd)
        {
            if (t == null)
                return null;
            if (cd == i)
            {
                if (t.Left == null)
                    return t;
                else
                    return FindMinimum(t.Left, i, (cd + 1) % Dimensions);
            }
            else
            {
                
                return Minimum(t, FindMinimum(t.Left, i, (cd + 1) % Dimensions),
                FindMinimum(t.Right, i, (cd + 1) % Dimensions), i);
            }
        }


        /// <summary>
        /// Returns whichever of p1, p2 and p3 is smallest on axis i, skipping null children; p1 is
        /// the parent. Ties go to p3 over p2 and to a child over p1, since each comparison needs
        /// the earlier candidate to be strictly smaller.
        /// </summary>
        private KdNode Minimum(KdNode p1, KdNode p2, KdNode p3, int i)
        {
            if (p1 == null)
                return null;
            KdNode lowest;
            if (p2 == null)
            {
                if (p3 == null)
                    return p1;
                if (i == 0)
                {
                    lowest = ((p1.RepresentedPoint.X < p3.RepresentedPoint.X) ? p1 : p3);
                }
                else
                {
                    lowest = ((p1.RepresentedPoint.Y < p3.RepresentedPoint.Y) ? p1 : p3);
                }
            }
            else
            {
                if (p3 == null)
                    lowest = p2;
                else if (i == 0)
                {
                    lowest =((p2.RepresentedPoint.X < p3.RepresentedPoint.X) ? p2 : p3);
                }

                else
                {
                    lowest = ((p2.RepresentedPoint.Y < p3.RepresentedPoint.Y) ? p2 : p3);
                }
                if (i == 0)
                {
                    lowest = ((p1.RepresentedPoint.X < lowest.RepresentedPoint.X) ? p1 : lowest);
                }
                else
                {
                    lowest =((p1.RepresentedPoint.Y < lowest.RepresentedPoint.Y) ? p1 : lowest);
                }
            }

            return lowest;
        }
		


        /// <summary>
        /// Makes the first item the root and inserts the rest in list order; the root's rectangle
        /// spans the full Int32 range on both axes, and every later cell is cut from it.
        /// </summary>
        internal KdTree(List<IHilbertTreeNode> mos)
        {
            //building by insertion. 
            if (mos.Count == 0)
            {
                RootNode = null;
                return;
            }
            RootNode = new KdNode(mos[0]);
            RootNode.BoundingRegion = new ComputationalRectangle(Int32.MinValue, Int32.MinValue, Int32.MaxValue, Int32.MaxValue);
            for (int i = 1; i < mos.Count; i++)
            {
                RootNode.Insert(mos[i]);
            }

        }

        /// <summary>
        /// Same construction as the list constructor; an empty list gives a tree with a null root.
        /// </summary>
        public static KdTree BuildTree(List<IHilbertTreeNode> mos)
        {
            KdTree ret = new KdTree();

            if (mos.Count == 0)
                return ret;
            ret.RootNode = new KdNode(mos[0]);
            ret.RootNode.BoundingRegion = new ComputationalRectangle(Int32.MinValue, Int32.MinValue, Int32.MaxValue, Int32.MaxValue);

            for (int i = 1; i < mos.Count; i++)
            {
                ret.RootNode.Insert(mos[i]);
            }


            return ret;
        }



        internal void InsertNode(IHilbertTreeNode mo)
        {
            if (RootNode == null)
            {
                RootNode = new KdNode(mo);
                RootNode.BoundingRegion = new ComputationalRectangle(Int32.MinValue, Int32.MinValue, Int32.MaxValue, Int32.MaxValue);
                return;
            }
            RootNode.Insert(mo);
        }

        /// <summary>
        /// Tells whether mo was found and removed.
        /// </summary>
        internal bool RemoveNode(IHilbertTreeNode mo)
        {
            // Reset before each call, since delete only ever sets it to true.
            _removed = false;
            RootNode = delete(mo, RootNode, 0, false);
		
            return _removed;
        }


        /// <summary>
        /// Unlinks every node before dropping the root, leaving an empty tree that InsertNode can
        /// refill.
        /// </summary>
        public void RemoveAll()
        {
            if (RootNode != null)
                RootNode.Destroy();
            RootNode = null;
        }


        /// <summary>
        /// Returns the items whose centers the shape contains, in traversal order; a null shape
        /// gives an empty list because SearchKDTree stops at once.
        /// </summary>
        public List<IHilbertTreeNode> RangeSearch(ComputationalShape sh)
        {
            List<KdNode> ret = new List<KdNode>(16);
            if (RootNode != null)
            {
                KdNode.SearchKDTree(RootNode, sh, ret);
            }
            return ret.Select(x => x.StoredNode).ToList();
        }

        /// <summary>
        /// Stable sort of indices[start, start + length) by the dists entry each index points to;
        /// dists itself is not reordered. Example: dists [5, 1, 3] with indices [0, 1, 2] ends as
        /// [1, 2, 0].
        /// </summary>
        private void MergeSortDistances(ref double[] dists, int start, int length, ref int[] indices)
        {
            if (length <= 1)
                return;
            int half = length / 2;
            MergeSortDistances(ref dists, start, half, ref indices);
            MergeSortDistances(ref dists, start + half, length - half, ref indices);
            MergeDistances(ref dists, start, start + half, start + length, ref indices);
        }

        //just sorting the indices by distances.
        private void MergeDistances(ref double[] dists, int start, int middle, int end, ref int[] indices)
        {
            int left = start;
            int right = middle;
            int i = 0;
            int[] tmp = null;
            if (end - start > 0)
                tmp = new int[end - start];
            // Equal distances take the left index first, keeping the sort stable; the merged run
            // is then copied back over indices[start, end).
            while (left < middle && right < end)
            {
                if (dists[indices[left]] <= dists[indices[right]])
                {
                    tmp[i++] = indices[left++];
                }
                else
                {
                    tmp[i++] = indices[right++];
                }
            }

            //one of these will be run
            while (left < middle)
            {
                tmp[i++] = indices[left++];
            }
            while (right < end)
            {
                tmp[i++] = indices[right++];
            }

            for (int k = 0; k < tmp.Length; k++)
            {
                indices[k + start] = tmp[k];
            }
        }


        /// <summary>
        /// An empty tree has no nearest item; otherwise the root's search applies the range limit.
        /// </summary>
        internal IHilbertTreeNode FindNearest(double xx, double yy, double range)
        {
            if (RootNode == null)
                return null;
            return RootNode.FindNearest(xx, yy, range);
          
        }
    }

    /// <summary>
    /// Pairs a node with its distance from the query point as results pass up through
    /// FindRegionNode.
    /// </summary>
    internal class DistNodeKd
    {
        internal double Distance;
        internal KdNode Node;

        public DistNodeKd() { }
    }
}
