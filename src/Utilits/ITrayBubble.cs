/*
 * Contract for showing a tray bubble window. Every argument defaults to an empty string.
 */
namespace syvavel.Utilits
{
    public interface ITrayBubble
    {
        void ShowBubbleWndow(string title = "", string message1 = "", string message2 = "", string linkText = "",
            string linkUrl = "", string acadCommand = "");
    }
}
