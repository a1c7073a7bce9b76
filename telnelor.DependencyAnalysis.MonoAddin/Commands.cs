/*
 * Command identifiers for the add-in; OpenToolWindow names the tool-window command.
 */
namespace telnelor.DependencyAnalysis.MonoAddin
{
    public enum Commands
    {
        OpenToolWindow,
    }
}
