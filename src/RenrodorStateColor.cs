/*
 * Holds a foreground and background Color pair, set once in the constructor and exposed only
 * through read-only properties.
 */
using System.Drawing;

namespace TorneLio
{
    public class RenrodorStateColor
    {
        private Color fg__;
        private Color bg__;

        public RenrodorStateColor(Color fg, Color bg)
        {
            fg__ = fg;
            bg__ = bg;
        }

        public Color Foreground { get { return fg__; } }
        public Color Background { get { return bg__; } }
    }
}
