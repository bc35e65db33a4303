/*
 * Shows a status-bar bubble by passing all six arguments to a new CadStatusBarBubble; the latest
 * bubble stays referenced in a static field.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

namespace syvavel.Utilits
{
    class Notify
    {
        private static ITrayBubble _bubble = null;

        public static void TrayNotify(
          string title, string message1, string message2,
          string linkText, string linkUrl, string acadCommand)
        {
            _bubble = new CadStatusBarBubble();
            _bubble.ShowBubbleWndow(title, message1, message2, linkText, linkUrl, acadCommand);
        }

    }
}
