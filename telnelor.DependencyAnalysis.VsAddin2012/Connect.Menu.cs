using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;

namespace telnelor.DependencyAnalysis.VsAddin2012
{
    public partial class Connect
    {
        /// <summary>
        /// The command's name; the host names it after the add-in's class, as QueryStatus and Exec
        /// receive it.
        /// </summary>
        private const string CommandName = "DependencyAnalysis";
        private const string FullCommandName = "telnelor.DependencyAnalysis.VsAddin2012.Connect." + CommandName;

        /// <summary>
        /// Adds the add-in's command to the Tools menu when the host sets up its user interface.
        /// </summary>
        private void AddMenuItem(ext_ConnectMode connectMode)
        {
            if (connectMode != ext_ConnectMode.ext_cm_UISetup)
                return;

            object[] contextGuids = new object[] { };
            var commands = (Commands2)this._applicationObject.Commands;
            var menuBar = ((CommandBars)this._applicationObject.CommandBars)["MenuBar"];
            var tools = (CommandBarPopup)menuBar.Controls["Tools"];
            try
            {
                Command command = commands.AddNamedCommand2(this._addInInstance, CommandName, "Dependency Analysis",
                    "Opens the dependency analysis", true, 59, ref contextGuids,
                    (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
                    (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
                if (command != null && tools != null)
                    command.AddControl(tools.CommandBar, 1);
            }
            catch (System.ArgumentException)
            {
                // The command exists from an earlier set-up.
            }
        }
    }
}
