using System.Windows;

namespace telnelor.GeometryWpf
{
    /// <summary>
    /// Item stored by the k-d tree. Only CenterX and CenterY fix its place, so they must not change
    /// while the item is in a tree. Otherwise delete will follow the wrong branch.
    /// </summary>
    public interface IHilbertTreeNodeData
    {
        double CenterX { get;  }

        double CenterY { get;  }
        ComputationalRectangle GetBoundingBox();
        ShapeOverlapping Contains(ComputationalShape range);
        double GetDistanceFrom(Point pt);
        double GetLevelOfDetailFactor();
        int Category { get; }
    }

    
}
