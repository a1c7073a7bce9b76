/*
 * Pairs a tree node with its distance from a nearest-point query.
 */
namespace telnelor.GeometryWpf
{
    internal class DistanceNode
    {
        internal double Distance;
        internal Node Node;
    }
}
