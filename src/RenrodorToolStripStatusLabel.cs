using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace TorneLio
{
    /// <summary>
    /// Exists only so status labels can be used through IRenrodorToolStripStatusLabel, which
    /// getPannel casts to.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RenrodorToolStripStatusLabel : ToolStripStatusLabel, IRenrodorToolStripStatusLabel
    {
    }
}
