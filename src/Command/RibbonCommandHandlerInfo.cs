/*
 * Ribbon command that shows the InfoPlugin window as a modal dialog when a ribbon button triggers
 * it. CanExecute always returns true.
 */
using System;
using System.Windows.Input;
using Autodesk.Windows;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System.Windows.Forms;

namespace syvavel.Command
{
    public class RibbonCommandHandlerInfo : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (parameter is RibbonButton)
            {
                // A new InfoPlugin is created on each click. ShowDialog blocks until the user
                // closes it.
                var infoPlugin = new InfoPlugin();
                infoPlugin.ShowDialog();
            }
        }
    }
}
