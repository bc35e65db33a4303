/*
 * Ribbon command that opens a new ProjectDescriptionForm as a modal dialog when a ribbon button
 * invokes it.
 */
using System;
using System.Windows.Input;
using Autodesk.Windows;

namespace syvavel.Command
{
    public class RibbonCommandHandlerProjectManager : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Parameters that are not a RibbonButton are ignored.
            if (parameter is RibbonButton)
            {
                var form = new ProjectDescriptionForm();
                form.ShowDialog();
            }
        }
    }
}
