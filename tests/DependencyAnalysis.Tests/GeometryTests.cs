/*
 * Exercises the geometry library's spatial indexes and shapes. A Hilbert tree and a k-d tree are
 * filled with small square test items, queried by range, nearest neighbour and k nearest, and
 * checked against answers worked out by brute force over the same list. Random inputs come from
 * seeded Random instances, so every run sees the same 50 layouts per loop. Range hits are gathered
 * into sets and put in list order before comparing, so the asserts check membership, not the order
 * a tree yields. The last test fixes the circle and rectangle overlap and distance rules that the
 * range queries rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using telnelor.GeometryWpf;
using Xunit;

namespace DependencyAnalysis.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Square test node of half-width size centred on (x, y); with size 0 it is a single point.
        /// Containment and distance are handed to its bounding box, so the trees see it as exactly
        /// that rectangle.
        /// </summary>
        private class Item : IHilbertTreeNode
        {
            private readonly ComputationalRectangle _box;

            public Item(double x, double y, int category = 1, double size = 0)
            {
                // Constructor order is left, top, right, bottom, matching L, T, R, B below; x = 2
                // with size 0.5 gives L = 1.5 and R = 2.5, so CenterX returns 2 again.
                _box = new ComputationalRectangle(x - size, y - size, x + size, y + size);
                Category = category;
            }

            public double CenterX { get { return (_box.L + _box.R) / 2; } }
            public double CenterY { get { return (_box.T + _box.B) / 2; } }
            public int Category { get; private set; }
            public ComputationalRectangle GetBoundingBox() { return _box; }
            public ShapeOverlapping Contains(ComputationalShape range) { return range.Contains(_box); }
            public double GetDistanceFrom(Point pt) { return _box.GetDistanceFrom(pt); }
            public double GetLevelOfDetailFactor() { return 1; }
            public override string ToString() { return CenterX + "," + CenterY; }
        }

        /// <summary>
        /// Far larger than any grid item, so a range search with it returns everything still in the
        /// tree.
        /// </summary>
        private static readonly ComputationalRectangle Everywhere = new ComputationalRectangle(-1000, -1000, 1000, 1000);

        /// <summary>
        /// Coordinates are integers from 0 to 9, so with 20 items several share a position; 1
        /// &lt;&lt; (i % 2) alternates the category between 1 and 2.
        /// </summary>
        private static List<IHilbertTreeNode> Grid(int count, int seed, double size)
        {
            var random = new Random(seed);
            return Enumerable.Range(0, count).Select(i => (IHilbertTreeNode)new Item(random.Next(0, 10), random.Next(0, 10), 1 << (i % 2), size)).ToList();
        }

        /// <summary>
        /// An empty tree has no root, and the guard then returns an empty set instead of searching
        /// from null.
        /// </summary>
        private static HashSet<IHilbertTreeNode> Found(HilbertTree tree, ComputationalShape range)
        {
            var found = new HashSet<IHilbertTreeNode>();
            if (tree.GetRoot() != null)
                HilbertTree.RangeSearch(tree.GetRoot(), range, found);
            return found;
        }

        [Fact]
        public void HilbertTreeBuildInsertSearchAndRemove()
        {
            for (int seed = 0; seed < 50; seed++)
            {
                var items = Grid(20, seed, 0.5);
                // Built from the first 15 items with the other 5 inserted, so both bulk build and
                // insertion must leave items findable.
                var tree = HilbertTree.BuildTree(items.Take(15).ToList());
                foreach (var item in items.Skip(15))
                    tree.InsertNode(item);
                Assert.Equal(20, Found(tree, Everywhere).Count);
                // With half-width 0.5 on integer centres, a centre of 3 gives a box from 2.5 to
                // 3.5 that reaches the query edge at 3, while a centre of 4 starts at 3.5 and
                // misses it; hence the 3.5 bound in the expected list.
                var inCorner = Found(tree, new ComputationalRectangle(-1, -1, 3, 3));
                Assert.Equal(items.Where(x => x.CenterX <= 3.5 && x.CenterY <= 3.5), inCorner.OrderBy(items.IndexOf));

                foreach (var item in items.Take(10))
                    tree.RemoveNode(item);
                Assert.Equal(new HashSet<IHilbertTreeNode>(items.Skip(10)), Found(tree, Everywhere));
            }
        }

        [Fact]
        public void RemovalTellsWhetherTheItemWasThereAndShrinksTheSize()
        {
            // Boxes span 0..1 for near, 2..3 for other and 50..60 for far, on both axes.
            var near = new Item(0.5, 0.5, 1, 0.5);
            var far = new Item(55, 55, 1, 5);
            var other = new Item(2.5, 2.5, 1, 0.5);
            var tree = HilbertTree.BuildTree(new List<IHilbertTreeNode> { near, far, other });
            Assert.True(tree.RemoveNode(far));
            var size = tree.GetSize();
            // With far gone, the tree's extent shrinks to the union of the two remaining boxes,
            // (0, 0) to (3, 3).
            Assert.Equal(new[] { 0.0, 0, 3, 3 }, new[] { size.L, size.T, size.R, size.B });
            Assert.False(tree.RemoveNode(far));

            var kd = KdTree.BuildTree(new List<IHilbertTreeNode> { near, far });
            Assert.True(kd.RemoveNode(far));
            Assert.False(kd.RemoveNode(far));
        }

        [Fact]
        public void NearestSearchesDescendIntoFarNodes()
        {
            // Distances from the query point (1, 0): near 1.5, (0, 5) about 5.1, (-100, 0) 101.
            var near = new Item(-0.5, 0);
            var items = new List<IHilbertTreeNode> { new Item(0, 5), new Item(-100, 0), near };
            // The tree is started from the first item only and the rest are inserted, so the
            // nearest item arrives last.
            var tree = HilbertTree.BuildTree(items.Take(1).ToList());
            foreach (var item in items.Skip(1))
                tree.InsertNode(item);
            Assert.Same(near, tree.FindNearest(1, 0, 1000, 0, 0));
            var kd = KdTree.BuildTree(new List<IHilbertTreeNode>());
            foreach (var item in items)
                kd.InsertNode(item);
            Assert.Same(near, kd.FindNearest(1, 0, 1000));

            for (int seed = 0; seed < 50; seed++)
            {
                var random = new Random(seed);
                var points = Enumerable.Range(0, 30).Select(i => (IHilbertTreeNode)new Item(random.NextDouble() * 100, random.NextDouble() * 100)).ToList();
                var query = new Point(random.NextDouble() * 100, random.NextDouble() * 100);
                var expected = points.OrderBy(x => x.GetDistanceFrom(query)).First();
                Assert.Same(expected, HilbertTree.BuildTree(points).FindNearest(query.X, query.Y, 1000, 0, 0));
                Assert.Same(expected, KdTree.BuildTree(points).FindNearest(query.X, query.Y, 1000));
            }
        }

        [Fact]
        public void NearestSearchFiltersByCategoryAndRange()
        {
            var a = new Item(1, 0, 1);
            var b = new Item(2, 0, 2);
            var tree = HilbertTree.BuildTree(new List<IHilbertTreeNode> { a, b });
            // Category 2 is asked for, so b at distance 2 wins over the nearer a, which has
            // category 1.
            Assert.Same(b, tree.FindNearest(0, 0, 1000, 0, 2));
            // A radius of 0.5 leaves a, at distance 1, out of reach, so the result is null.
            Assert.Null(tree.FindNearest(0, 0, 0.5, 0, 0));
        }

        [Fact]
        public void KNearestAreSortedEvenWhenFewerThanK()
        {
            var far = new Item(5, 0);
            var mid = new Item(3, 0);
            var close = new Item(1, 0);
            var corner = new Item(3.5, 3.5);
            var tree = HilbertTree.BuildTree(new List<IHilbertTreeNode> { far, mid, corner, close });
            // Distances from the origin are close 1, mid 3, corner about 4.95 and far 5; k = 2
            // keeps the first two in that order.
            Assert.Equal(new IHilbertTreeNode[] { close, mid }, tree.FindkNearest(2, new Point(0, 0), 0, 10));
            // Asking for 5 when only 4 items exist returns all of them, still sorted by distance.
            Assert.Equal(new IHilbertTreeNode[] { close, mid, corner, far }, tree.FindkNearest(5, new Point(0, 0), 0, 10));
            // (3.5,3.5) lies in the circle's box but beyond radius 4
            Assert.Equal(new IHilbertTreeNode[] { close, mid }, tree.FindkNearest(5, new Point(0, 0), 0, 4));
        }

        [Fact]
        public void KdTreeBuildSearchAndDeleteWithEqualCoordinates()
        {
            for (int seed = 0; seed < 50; seed++)
            {
                var items = Grid(20, seed, 0);
                var tree = KdTree.BuildTree(items.ToList());
                // With size 0 each item is a point, and a point at 4 lies on the query edge and is
                // expected in the result.
                Assert.Equal(items.Where(x => x.CenterX <= 4 && x.CenterY <= 4).OrderBy(items.IndexOf),
                    tree.RangeSearch(new ComputationalRectangle(-1, -1, 4, 4)).OrderBy(items.IndexOf));
                foreach (var item in items.Take(10))
                    tree.RemoveNode(item);
                Assert.Equal(items.Skip(10).OrderBy(items.IndexOf), tree.RangeSearch(Everywhere).OrderBy(items.IndexOf));
            }
        }

        [Fact]
        public void ShapesContainOverlapAndMeasure()
        {
            var circle = new ComputationalCircle(0, 0, 10);
            // The nearest corner, (8, 8), is about 11.3 from the centre, which is beyond radius
            // 10.
            Assert.Equal(ShapeOverlapping.Outside, circle.Contains(new ComputationalRectangle(8, 8, 10, 10)));
            // Corner (5, 5) is about 7.1 from the centre, so part of the box lies inside the
            // circle and part does not.
            Assert.Equal(ShapeOverlapping.Intersects, circle.Contains(new ComputationalRectangle(5, 5, 20, 20)));
            // A box enclosing the whole circle counts as Intersects, not Contains; Contains is
            // kept for a box lying wholly inside the shape, as the next line shows.
            Assert.Equal(ShapeOverlapping.Intersects, circle.Contains(new ComputationalRectangle(-20, -20, 20, 20)));
            Assert.Equal(ShapeOverlapping.Contains, circle.Contains(new ComputationalRectangle(-1, -1, 1, 1)));
            var rectangle = new ComputationalRectangle(0, 0, 10, 10);
            Assert.Equal(ShapeOverlapping.Contains, rectangle.Contains(new ComputationalRectangle(1, 1, 2, 2)));
            Assert.Equal(ShapeOverlapping.Intersects, rectangle.Contains(new ComputationalRectangle(5, 5, 15, 15)));
            Assert.Equal(ShapeOverlapping.Outside, rectangle.Contains(new ComputationalRectangle(11, 11, 15, 15)));
            // (13, 14) lies 3 to the right of the box and 4 below it, so the distance is the
            // hypotenuse 5; a point inside has distance 0.
            Assert.Equal(5, rectangle.GetDistanceFrom(new Point(13, 14)));
            Assert.Equal(0, rectangle.GetDistanceFrom(new Point(3, 3)));
        }
    }
}
