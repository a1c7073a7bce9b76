/*
 * Names the routing algorithms RoutingMediator can send a transition to.
 */
namespace telnelor.GraphWpf.Arrange
{
    public enum RoutingStyle
    {
        FreeHand,
        BusVertical,
        BusHorizontal,
        TwoPointVertical,
        TwoPointHorizontal
    }
}
