/*
 * Ribbon command that calls ToolbarRubicon.ShowPaletteEquipmentSpecification when it is clicked
 * from a ribbon button.
 */
using System;
using System.Windows.Input;
using Autodesk.Windows;

namespace syvavel.Command
{
    public class RibbonCommandHandlerEquipmentSpecification : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Any other kind of parameter is ignored.
            if (parameter is RibbonButton)
            {
                ToolbarRubicon.ShowPaletteEquipmentSpecification();
            }
        }
    }
}
