/*
 * Sets the text of a status bar panel, optionally with foreground and background colours.
 */
using System.Drawing;

namespace TorneLio
{
    public interface IRenrodorStatusStrip
    {
        void SetStatusBarText(RenrodorStatusBarPannel statusBar, string str);
        void SetStatusBarText(RenrodorStatusBarPannel statusBar, string str, Color fg, Color bg);
    }
}
