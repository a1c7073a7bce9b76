/*
 * Exposes one read-only IHilbertTreeNodeData property to implementers.
 */
using telnelor.GeometryWpf;

namespace telnelor.GraphWpf
{
    interface IPresenter
    {
        IHilbertTreeNodeData HilbertNode { get; }
    }
}
