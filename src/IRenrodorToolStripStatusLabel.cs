/*
 * Exposes a status label's text and its foreground and background colours as settable properties.
 */
using System.Drawing;

namespace TorneLio
{
    public interface IRenrodorToolStripStatusLabel
    {
        string Text { get; set; }
        Color ForeColor { get; set; }
        Color BackColor { get; set; }
    }
}
