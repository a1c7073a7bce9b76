using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace telnelor.GeometryWpf
{
    /// <summary>
    /// A k-d tree over box corners. Every item is inserted four times, once for each corner
    /// combination, so a range query that touches any corner finds it. Results are collected in a
    /// set to remove the duplicates.
    /// </summary>
    public class HilbertTree
    {
        // The following member is static, so that all trees may work with 2-dimensional data
        internal static int Dimensions = 2;
        private HilbertTreeNode _rootNode;
        // Set by Delete when it meets the item itself, so RemoveNode can tell whether it was there.
        private bool _removed;

        public HilbertTreeNode GetRoot() { return _rootNode; }
        
        public ComputationalRectangle GetSize() { if (_rootNode != null) return _rootNode.BoundingRegion; else return new ComputationalRectangle(); }

        #region Delete node
        /// <summary>
        /// Removes the node for one corner of the item. cd is the split axis at this depth, with 0
        /// for X and 1 for Y. bfound is true once the target was replaced and the delete continues
        /// below, and then regions are not recalculated at the lower levels; above the target,
        /// every node on the path is recalculated, so its region no longer holds the item.
        /// </summary>
        private HilbertTreeNode Delete(IHilbertTreeNode data, HilbertTreeNode t, int cd, bool bfound, HilbertTreeNode.LowAndHighCombination lowAndHigh)
        {
            if (t == null)
                return null;

            if (data == t.StoredData && t.LowAndHigh == lowAndHigh)
            {
                if (!bfound)
                    _removed = true;
                // Equal values lie on the left, so the replacement is the largest in the current
                // axis: from the left subtree, or else from the right subtree, which then moves to
                // the left. The replacement brings its own corner, and is deleted along its path.
                HilbertTreeNode subtree = t.Left ?? t.Right;
                if (subtree == null)
                {
                    return null;
                }
                HilbertTreeNode replacement = FindMaximum(subtree, cd, (cd + 1) % Dimensions);
                t.TakeOver(replacement);
                t.Right = t.Left == null ? null : t.Right;
                t.Left = Delete(replacement.StoredData, subtree, (cd + 1) % Dimensions, true, replacement.LowAndHigh);
            }
            else
            {
                double itemValue, nodeValue;
                if (cd == 0)
                {
                    nodeValue = t.RepresentingPoint.X;
                    // The item's corner for this pass is chosen the same way RepresentingPoint
                    // picks it, so the search follows the path Insert took.
                    if (lowAndHigh == HilbertTreeNode.LowAndHighCombination.LowXLowY || lowAndHigh == HilbertTreeNode.LowAndHighCombination.LowXHighY)
                        itemValue = data.GetBoundingBox().L;
                    else
                        itemValue = data.GetBoundingBox().R;
                }
                else
                {
                    nodeValue = t.RepresentingPoint.Y;
                    if (lowAndHigh == HilbertTreeNode.LowAndHighCombination.LowXLowY || lowAndHigh == HilbertTreeNode.LowAndHighCombination.HighXLowY)
                        itemValue = data.GetBoundingBox().T;
                    else
                        itemValue = data.GetBoundingBox().B;
                }

                // The <= matches Insert, which sends equal values to the left.
                if (itemValue <= nodeValue)
                    t.Left = Delete(data, t.Left, (cd + 1) % Dimensions, bfound, lowAndHigh);
                else
                    t.Right = Delete(data, t.Right, (cd + 1) % Dimensions, bfound, lowAndHigh);
            }
            if (!bfound)
                t.RecalculateRegion();
            return t;
        }

        

        #endregion


        #region Minimum search

        /// <summary>
        /// Largest node in axis i. Where the current level splits on i, a larger node can only lie
        /// on the right; elsewhere both branches must be searched.
        /// </summary>
        private HilbertTreeNode FindMaximum(HilbertTreeNode t, int i, int currentDimension)
        {
            if (t == null)
            {
                return null;
            }
            HilbertTreeNode best = t;
            var children = currentDimension == i ? new[] { t.Right } : new[] { t.Left, t.Right };
            foreach (var child in children)
            {
                var found = FindMaximum(child, i, (currentDimension + 1) % Dimensions);
                if (found != null && Coordinate(found, i) > Coordinate(best, i))
                    best = found;
            }
            return best;
        }

        private static double Coordinate(HilbertTreeNode t, int i)
        {
            return i == 0 ? t.RepresentingPoint.X : t.RepresentingPoint.Y;
        }

        /// <summary>
        /// Smallest node in axis i. Where the current level splits on i, only the left branch can
        /// hold the minimum; elsewhere both branches must be searched.
        /// </summary>
        private HilbertTreeNode FindMinimum(HilbertTreeNode t, int i, int currentDimension)
        {
            if (t == null)
            {
                return null;
            }
            else if (currentDimension == i)
            {
                if (t.Left == null)
                {
                    return t;
                }
                else
                {
                    return FindMinimum(t.Left, i, (currentDimension + 1) % Dimensions);
                }
            }
            else
            {
                return Minimum(t,
                    FindMinimum(t.Left, i, (currentDimension + 1) % Dimensions),
                    FindMinimum(t.Right, i, (currentDimension + 1) % Dimensions), i);
            }
        }

        private HilbertTreeNode Minimum(HilbertTreeNode p1, HilbertTreeNode p2, int dimension)
        {
            HilbertTreeNode minP = null;
            switch (dimension)
            {
                case 0:
                    if (p1.RepresentingPoint.X < p2.RepresentingPoint.X)
                        minP = p1;
                    else
                        minP = p2;
                    break;
                case 1:
                    if (p1.RepresentingPoint.Y < p2.RepresentingPoint.Y)
                        minP = p1;
                    else
                        minP = p2;
                    break;
                default:
                    System.Diagnostics.Debug.Assert(false, "i is larger 1");
                    break;
            }
            return minP;
        }

        /// <summary>
        /// p1 is the current node and must not be null. The null children are skipped and the
        /// smallest of the rest is returned.
        /// </summary>
        private HilbertTreeNode Minimum(HilbertTreeNode p1, HilbertTreeNode p2, HilbertTreeNode p3, int dimension)
        {
            if (p1 == null)
            {
                return null;
            }
            else
            {
                HilbertTreeNode min;
                if (p2 == null)
                {
                    if (p3 == null)
                    {
                        min = p1;
                    }
                    else
                    {
                        min = Minimum(p1, p3, dimension);
                    }
                }
                else
                {
                    if (p3 == null)
                    {
                        min = p2;
                    }
                    else
                    {
                        min = Minimum(p2, p3, dimension);
                    }
                    min = Minimum(p1, min, dimension);
                }
                return min;
            }
        }

        #endregion

        #region Constructors
        private HilbertTree() { }

        public static HilbertTree BuildTree(System.Collections.Generic.List<IHilbertTreeNode> data)
        {
            HilbertTree ret = new HilbertTree();
            if (data == null || data.Count == 0)
                ret._rootNode = null;
            else
            {
                ret._rootNode = new HilbertTreeNode(data[0], HilbertTreeNode.LowAndHighCombination.LowXLowY);
                // The root region is bounded by the int range instead of infinity, so coordinates
                // outside it fall outside every controlled region.
                ret._rootNode.ControlledRegion = new ComputationalRectangle(int.MinValue, int.MinValue, int.MaxValue, int.MaxValue);
                // The first item's other three corners go in after it becomes the root, so all
                // four of its corners are stored.
                ret._rootNode.Insert(new HilbertTreeNode(data[0], HilbertTreeNode.LowAndHighCombination.LowXHighY));
                ret._rootNode.Insert(new HilbertTreeNode(data[0], HilbertTreeNode.LowAndHighCombination.HighXLowY));
                ret._rootNode.Insert(new HilbertTreeNode(data[0], HilbertTreeNode.LowAndHighCombination.HighXHighY));

                for (int n = 1; n < data.Count; n++)
                {
                    ret._rootNode.Insert(new HilbertTreeNode(data[n], HilbertTreeNode.LowAndHighCombination.LowXLowY));
                    ret._rootNode.Insert(new HilbertTreeNode(data[n], HilbertTreeNode.LowAndHighCombination.LowXHighY));
                    ret._rootNode.Insert(new HilbertTreeNode(data[n], HilbertTreeNode.LowAndHighCombination.HighXLowY));
                    ret._rootNode.Insert(new HilbertTreeNode(data[n], HilbertTreeNode.LowAndHighCombination.HighXHighY));
                }
            }
            return ret;
        }
       
        #endregion


        public void InsertNode(IHilbertTreeNode data)
        {
            if (_rootNode == null)
            {
                _rootNode = new HilbertTreeNode(data, HilbertTreeNode.LowAndHighCombination.LowXLowY);
                _rootNode.ControlledRegion = new ComputationalRectangle(int.MinValue, int.MinValue, int.MaxValue, int.MaxValue);
            }
            else
                _rootNode.Insert(new HilbertTreeNode(data, HilbertTreeNode.LowAndHighCombination.LowXLowY));
            // These run whether or not the root was just created, so every item always gets all
            // four corners.
            _rootNode.Insert(new HilbertTreeNode(data, HilbertTreeNode.LowAndHighCombination.LowXHighY));
            _rootNode.Insert(new HilbertTreeNode(data, HilbertTreeNode.LowAndHighCombination.HighXLowY));
            _rootNode.Insert(new HilbertTreeNode(data, HilbertTreeNode.LowAndHighCombination.HighXHighY));
        }


        public bool RemoveNode(IHilbertTreeNode data)
        {
            // One pass per corner, with the same order as insertion. The return value tells
            // whether the item was in the tree.
            _removed = false;
            _rootNode = Delete(data, _rootNode, 0, false, HilbertTreeNode.LowAndHighCombination.LowXLowY);
            _rootNode = Delete(data, _rootNode, 0, false, HilbertTreeNode.LowAndHighCombination.LowXHighY);
            _rootNode = Delete(data, _rootNode, 0, false, HilbertTreeNode.LowAndHighCombination.HighXLowY);
            _rootNode = Delete(data, _rootNode, 0, false, HilbertTreeNode.LowAndHighCombination.HighXHighY);
            return _removed;
        }

        public void RemoveAll()
        {
            if (_rootNode != null)
                _rootNode.Destroy();
            _rootNode = null;
        }

        /// <summary>
        /// Gathers into ret every stored item whose shape overlaps the range. It recurses only into
        /// nodes whose controlled region meets the range or whose bounding region overlaps it, and
        /// adds a whole subtree when the range covers the region completely.
        /// </summary>
        public static void RangeSearch(HilbertTreeNode v, ComputationalShape range, HashSet<IHilbertTreeNode> ret)
        {
            if (v == null || range == null)
                return;
            if (v.IsLeaf())
            {
                // The set removes duplicates, since one item sits in up to four nodes.
                if (v.StoredData.Contains(range) != ShapeOverlapping.Outside && !ret.Contains(v.StoredData))
                    ret.Add(v.StoredData);
            }
            else
            {
                ShapeOverlapping containsResult;
                if ((containsResult = range.Contains(v.ControlledRegion)) == ShapeOverlapping.Contains)
                {
                    v.Report(ref ret);
                }
                else if (containsResult == ShapeOverlapping.Intersects || range.Contains(v.BoundingRegion) != ShapeOverlapping.Outside)
                {
                    RangeSearch(v.Left, range, ret);
                    RangeSearch(v.Right, range, ret);

                    if (v.StoredData.Contains(range) != ShapeOverlapping.Outside && !ret.Contains(v.StoredData))
                        ret.Add(v.StoredData);
                }
            }
        }

        /// <summary>
        /// Sorts an array of double values through their indices.
        /// <seealso>MergesortDistances</seealso>
        /// </summary>
        /// <param name="dists">Array of values</param>
        /// <param name="start">Start index of the sorting interval</param>
        /// <param name="length">Number of elements between start and end</param>
        /// <param name="indices">indices of the elements sorted by their distances(nearest element first).</param>
        private void MergeSortDistances(double[] dists, int start, int length, int[] indices)
        {
            // A stable top-down merge sort that moves only the indices and leaves dists unchanged,
            // so equal distances keep their original order.
            if (length <= 1)
                return;
            int split = length / 2;
            MergeSortDistances(dists, start, split, indices);
            MergeSortDistances(dists, start + split, length - split, indices);
            MergeDistances(dists, start, start + split, start + length, indices);
        }

        /// <summary>
        /// Merges the two sorted index intervals [start, middle) and [middle, end) by their distances.
        /// <seealso>MergesortDistances</seealso>
        /// </summary>
        /// <param name="dists">Array of values</param>
        /// <param name="start">Start index of the sorting interval</param>
        /// <param name="middle">Start index of the second interval</param>
        /// <param name="end">End index (exclusive) of the sorting interval</param>
        /// <param name="indices">indices of the elements sorted by their distances(nearest element first).</param>
        private void MergeDistances(double[] dists, int start, int middle, int end, int[] indices)
        {
            int i1 = start;
            int i2 = middle;
            int idx = 0;
            int[] tmpIndices = null;
            if (end - start > 0)
                tmpIndices = new int[end - start];
            if (tmpIndices == null) return;

            while (i1 < middle && i2 < end)
            {
                if (dists[indices[i1]] <= dists[indices[i2]])
                    tmpIndices[idx++] = indices[i1++];
                else
                    tmpIndices[idx++] = indices[i2++];
            }
            while (i1 < middle)
            {
                tmpIndices[idx++] = indices[i1++];
            }
            while (i2 < end)
            {
                tmpIndices[idx++] = indices[i2++];
            }
            // copy result to array, now sorted
            for (int i = 0; i < tmpIndices.Length; i++)
                indices[i + start] = tmpIndices[i];
        }

        /// <summary>
        /// Returns 'k' objects that are nearest to the point 'pt'. 
        /// Optionally the caller may specify 'types' to limit the search.
        /// </summary>
        /// <param name="k">number of objects that shoud be found</param>
        /// <param name="pt">'nearest' is a relative term PURE convenience!</param>
        /// <param name="types">limits the search to objects with theese type bits (OR'ed), 0 means no limit</param>
        /// <param name="range">radius around 'pt' in which objects are searched</param>
        /// <returns>k nearest objects</returns>
        public List<IHilbertTreeNode> FindkNearest(int k, Point pt, int types, double range)
        {
            // A k below 1 or an empty hit set gives null, but fewer than k hits gives a shorter
            // list, so callers must handle both.
            if (k < 1)
                return null;

            HashSet<IHilbertTreeNode> result = new HashSet<IHilbertTreeNode>();

            // The candidates are whatever overlaps the circle's range. Their distance to the box
            // is only measured afterwards.
            ComputationalShape circ = new ComputationalCircle(pt.X, pt.Y, range);
            if (_rootNode != null)
                RangeSearch(_rootNode, circ, result);

            if (result.Count == 0)
                return null;

            List<IHilbertTreeNode> nodeDataList = new List<IHilbertTreeNode>(result);
            result = null;

            if (types != 0)
            {
                //remove non typecompatible nodes from the result list
                for (int i = nodeDataList.Count - 1; i > -1; i--)
                {
                    bool compatible = false;

                    int category = nodeDataList[i].Category;
                    // An item passes only when every one of its category bits is among the
                    // requested types.
                    if ((category & types) == category)
                        compatible = true;
                    if (!compatible)
                        nodeDataList.RemoveAt(i);
                }
            }

            double[] distances = new double[nodeDataList.Count];
            int[] indices = new int[distances.Length];
            for (int i = 0; i < distances.Length; i++)
            {
                // Items that overlap pt all get distance 0, and the stable sort then keeps their
                // set order.
                distances[i] = nodeDataList[i].GetBoundingBox().GetDistanceFrom(pt);
                indices[i] = i;
            }

            // sort the distances
            MergeSortDistances(distances, 0, distances.Length, indices);

            // return top 'k' nodeDatas
            List<IHilbertTreeNode> retList = new List<IHilbertTreeNode>();

            for (int i = 0; i < Math.Min(k, indices.Length); i++)
            {
                retList.Add(nodeDataList[indices[i]]);
            }

            return retList;
        }

        /// <summary>
        /// Returns the object that is nearest to the point 'xx', 'yy' within 'range'. 
        /// Optionally the caller may specify 'direction' and 'types' to limit the search.
        /// </summary>
        /// <param name="range">maximum distance of the object</param>
        /// <param name="direction">bits of the directions in which is searched, 0 means no limit</param>
        /// <param name="types">limits the search to objects with theese type bits (OR'ed), 0 means no limit</param>
        /// <returns>the nearest object or null</returns>
        public IHilbertTreeNode FindNearest(double xx, double yy, double range, int direction, int types)
        {
            // The node search filters by direction and types itself. The category is checked again
            // here in case the node search returns a mismatch.
            if (_rootNode == null)
                return null;
            IHilbertTreeNode nearest = _rootNode.FindNearest(xx, yy, range, direction, types);
            if (nearest == null)
            {
                return null;
            }
            if (types != 0)
            {
                int category = nearest.Category;
                if ((category & types) != category)
                    return null;
            }

            return nearest;
        }

        public static int[] CreateRandomOrder(int numberOfObjects)
        {
            if (numberOfObjects < 0)
                throw new ArgumentOutOfRangeException("numberOfObjects must be greater or equal 0");
            int[] tmp = new int[numberOfObjects];

            for (int i = 0; i < numberOfObjects; i++)
                tmp[i] = i;

            // now randomize array
            Random rnd = new Random();
            // A Fisher-Yates shuffle. A new Random seeded by time is made on each call, so calls
            // close together can give the same order.
            for (int i = numberOfObjects; i > 1; i--)
            {
                int nextPos = rnd.Next(i);
                int tmpPos = tmp[nextPos];
                tmp[nextPos] = tmp[i - 1];
                tmp[i - 1] = tmpPos;
            }

            return tmp;
        }
    }
}
