/*
 * Opens the add-in's window as a modal dialog on its own STA thread and lets only one copy be open
 * at a time. A static flag set under a lock marks the window as open, and Update reads it to
 * disable the command meanwhile.
 */
using System.Threading;
using System.Windows;
using MonoDevelop.Components.Commands;
using telnelor.DependencyAnalysis.CommonAddin.Models;

namespace telnelor.DependencyAnalysis.MonoAddin
{
    public class OpenToolWindowHandler : CommandHandler
    {

        private static readonly object LockSingleWindow = new object ();
        private static bool _isOpen;

        protected override void Run ()
        {
            base.Run ();

            var thread = new Thread (() =>
            {
                // Checking and setting the flag under the lock stops two quick runs from both
                // opening a window.
                lock  (LockSingleWindow)
                {
                    if (_isOpen) return;
                    _isOpen = true;
                }

                try
                {
                    var window = new AddinWindow ();
                    var solution = new MonoSolution ();
                    solution.Refresh ();
                    window.DataContext = new AddinModel(solution);
                    window.ShowDialog ();
                }
                finally
                {
                    // Runs when the dialog closes or its setup throws, which re-enables the
                    // command.
                    _isOpen = false;
                }
            });
            thread.SetApartmentState (ApartmentState.STA);
            thread.Start ();
        }

        protected override void Update (CommandInfo info)
        {
            base.Update (info);
            info.Enabled = !_isOpen;
        }
    }
}
