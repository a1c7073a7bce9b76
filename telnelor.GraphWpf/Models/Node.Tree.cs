using System.Windows;

namespace telnelor.GraphWpf.Models
{
    public partial class Node
    {
        /// <summary>
        /// The distance of the point to the node's box; 0 inside it.
        /// </summary>
        public double GetDistanceFrom(Point pt)
        {
            return GetBoundingBox().GetDistanceFrom(pt);
        }

        public double GetLevelOfDetailFactor()
        {
            return 1;
        }
    }
}
