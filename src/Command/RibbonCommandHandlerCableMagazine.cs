/*
 * Ribbon command that calls ToolbarRubicon.ShowPaletteCableMagazine when it is clicked from a
 * ribbon button.
 */
using System;
using System.Windows.Input;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

using Autodesk.Windows;

namespace syvavel.Command
{
    public class RibbonCommandHandlerCableMagazine : ICommand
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
                ToolbarRubicon.ShowPaletteCableMagazine();
            }
        }
    }
}
