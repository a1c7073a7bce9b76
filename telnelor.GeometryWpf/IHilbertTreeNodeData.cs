using System.Windows;

namespace telnelor.GeometryWpf
{
    /// <summary>
    /// The older copy of IHilbertTreeNode, which the trees now store; it is left out of the build.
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
