/*
 * Ribbon command that opens the palette through ToolbarRubicon.ShowPaletteCalc for a ribbon button
 * click. CanExecute always returns true.
 */
using System;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Windows;

namespace syvavel.Command
{
    public class RibbonCommandHandlerCalc : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Does nothing when the parameter is not a RibbonButton.
            if (parameter is RibbonButton)
            {
                ToolbarRubicon.ShowPaletteCalc();
            }
        }
    }
}
