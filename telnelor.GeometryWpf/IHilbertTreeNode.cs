/*
 * Contract for items held in the tree: Node places each item by its bounding box and filters
 * searches by its Category bits.
 */
using System.Windows;

namespace telnelor.GeometryWpf
{
    public interface IHilbertTreeNode
    {
        double CenterX { get; }
        double CenterY { get; }
        ComputationalRectangle GetBoundingBox();
        ShapeOverlapping Contains(ComputationalShape range);
        double GetDistanceFrom(Point pt);
        double GetLevelOfDetailFactor();
        int Category { get; }
    }
}
