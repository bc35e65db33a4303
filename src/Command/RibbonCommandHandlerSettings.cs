/*
 * Ribbon command that builds a new GlobalSettings window and shows it as a modal dialog each time
 * a ribbon button triggers it.
 */
using System;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Windows;

namespace syvavel.Command
{
    public class RibbonCommandHandlerSettings : ICommand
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
                // A new window is created on each click, so nothing carries over between openings.
                var global = new GlobalSettings();
                global.ShowDialog();
            }       
        }
    }
}
