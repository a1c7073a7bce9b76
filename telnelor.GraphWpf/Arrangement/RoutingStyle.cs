namespace telnelor.GraphWpf.Arrangement
{
    /// <summary>
    /// How an edge is routed between its nodes.
    /// </summary>
    public enum RoutingStyle
    {
        FreeHand,
        FreeHandHorizontal,
        FreeHandVertical,
        TwoPointHorizontal,
        TwoPointVertical,
        BusHorizontal,
        BusVertical
    }
}
