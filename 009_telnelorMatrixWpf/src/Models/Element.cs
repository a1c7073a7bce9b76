namespace telnelor.MatrixWpf.Models
{
    /// <summary>
    /// Item type of the public Elements list; it holds no data of its own yet.
    /// </summary>
    public class Element: NotifyingObject
    {
    }
}
