/*
 * Shows a notification balloon from an icon in the AutoCAD status-bar tray and, when the balloon's
 * link is clicked, sends a stored command to the active drawing. ShowBubbleWndow stores the
 * command, adds the tray item, fills the balloon and shows it. The Closed handler then runs the
 * command and removes and disposes the item, the icon and the balloon. The item and icon are
 * created once per instance, while the handler disposes them after the first balloon closes.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;
using System.Drawing;
using System.Reflection;


namespace syvavel.Utilits
{
    public class CadStatusBarBubble : ITrayBubble
    {
        /// <summary>
        /// Set by each ShowBubbleWndow call and read when the balloon closes; when it is empty,
        /// nothing is sent.
        /// </summary>
        private string _commandOnLinkClick = "";

        private TrayItem _item;

        private TrayItemBubbleWindow _bubble;

        /// <summary>
        /// Icon associated with the executing assembly's file, used as the tray item's image.
        /// </summary>
        private Icon _UIco = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);

        public CadStatusBarBubble()
        {   
            this._item = new TrayItem() { Icon = this._UIco, ToolTipText = "Система оповещений плагина DRAREREX", Visible = true, Enabled = true };
        }

        public void ShowBubbleWndow(string title = "", string message1 = "", string message2 = "", string linkText = "", string linkUrl = "", string acadCommand = "")
        {
            // Stored before the balloon is shown so the Closed handler can read it later.
            _commandOnLinkClick = acadCommand;
            Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.TrayItems.Add(_item);
            _bubble = new TrayItemBubbleWindow() { IconType = IconType.Information, Title = title, Text = message1 };
            if (!string.IsNullOrEmpty(message2))
            {
                _bubble.Text2 = message2;
            }
            // The link is set only when both its text and its URL are given; otherwise neither is
            // set.
            if (!string.IsNullOrEmpty(linkText) && !string.IsNullOrEmpty(linkUrl))
            {
                _bubble.HyperText = linkText;
                _bubble.HyperLink = linkUrl;
            }            
            // The handler cleans up after any close reason, not only after a link click.
            _bubble.Closed += new TrayItemBubbleWindowClosedEventHandler(_bubble_Closed);
            this._item.ShowBubbleWindow(_bubble);
            // Refreshes the status bar so the newly added icon and its balloon appear.
            Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Update();
        }

        private void _bubble_Closed(object sender, TrayItemBubbleWindowClosedEventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // With no active drawing no command is sent, and the icon is still removed.
            if (null != doc && e.CloseReason == TrayItemBubbleWindowCloseReason.HyperlinkClicked)
            {
                if (!string.IsNullOrEmpty(_commandOnLinkClick))
                {
                    // The arguments ask AutoCAD to activate the document and to echo the command
                    // text on the command line.
                    doc.SendStringToExecute(_commandOnLinkClick, true, false, true);
                }
            }

            // The item is taken off the status bar before it is disposed.
            Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.TrayItems.Remove(_item);
            _item.Dispose();
            _UIco.Dispose();
            _bubble.Dispose();
            _bubble = null;         
        }
    }
}
