/*
 * Ribbon command that points ITVlayout at the Frames(F3).dwg template in Resources\Framework, next
 * to the plug-in assembly, and then calls ITVlayout.AddLayout.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Autodesk.Windows;
using syvavel.Utilits;

namespace syvavel.Command
{
    public class RibbonCommandHandlerlayoutAdd : ICommand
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
                // Frames must be set before AddLayout is called, because the template path reaches
                // it only through this static property.
                ITVlayout.Frames = $@"{Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}\Resources\Framework\Frames(F3).dwg";
                ITVlayout.AddLayout();
            }        
        }
    }
}
