/*
 * Ribbon command that opens the palette through ToolbarRubicon.ShowPaletteReplacingBlocks for a
 * ribbon button click. CanExecute always returns true.
 */
using System;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Windows;

namespace syvavel.Command
{
    public class RibbonCommandHandlerReplace : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Does nothing unless the parameter is a RibbonButton.
            if (parameter is RibbonButton)
            {
                ToolbarRubicon.ShowPaletteReplacingBlocks();
            }
        }
    }
}
