/*
 * Ribbon command that opens the palette through ToolbarRubicon.ShowPaletteAvtoNum when it is
 * clicked from a ribbon button. CanExecute always returns true.
 */
using System;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Windows;

namespace syvavel.Command
{
    public class RibbonCommandHandlerAutoNum : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Any parameter that is not a RibbonButton is ignored, so calling the command another
            // way does nothing.
            if (parameter is RibbonButton)
            {
                ToolbarRubicon.ShowPaletteAvtoNum();
            }
        }
    }
}
