/*
 * Lists four sides a connector can face, plus None when no side applies.
 */
namespace telnelor.GraphWpf.Arrangement
{
    public enum ConnectorOrientation
    {
        None, Left, Top, Right, Bottom
    }
}
