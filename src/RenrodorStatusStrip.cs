/*
 * Sets the text, and optionally the colours, of one of four status panels in a Windows Forms
 * status strip. Both public setters find the panel through getPannel, do nothing when it yields
 * null, then write the values and refresh the strip. When called from a thread other than the one
 * that owns the control, they marshal the same work onto it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public class RenrodorStatusStrip : StatusStrip, IRenrodorStatusStrip
    {
        /// <summary>
        /// Maps each enum value to a fixed item key. A value outside the four cases, a key with no
        /// matching item, or an item that is not an IRenrodorToolStripStatusLabel all give null.
        /// </summary>
        private IRenrodorToolStripStatusLabel getPannel(RenrodorStatusBarPannel pannel)
        {
            IRenrodorToolStripStatusLabel showPannel = null;

            switch (pannel)
            {
                case RenrodorStatusBarPannel.systemMessage_:
                    showPannel = Items["systemMessage"] as IRenrodorToolStripStatusLabel;
                    break;

                case RenrodorStatusBarPannel.connectionStatus_:
                    showPannel = Items["connectionStatus"] as IRenrodorToolStripStatusLabel;
                    break;

                case RenrodorStatusBarPannel.sessionStatus_:
                    showPannel = Items["sessionStatus"] as IRenrodorToolStripStatusLabel;
                    break;

                case RenrodorStatusBarPannel.activeServerInformation_:
                    showPannel = Items["activeServerInfo"] as IRenrodorToolStripStatusLabel;
                    break;
            }

            return showPannel;
        }

        public void SetStatusBarText(RenrodorStatusBarPannel pannel, string str)
        {
            var showPannel = getPannel(pannel);
            if (showPannel == null)
            {
                return;
            }

            // Invoke blocks until the owning thread has run the delegate, so the caller returns
            // only after the panel is updated. The early return keeps the label from being written
            // a second time off that thread.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate()
                    {
                        showPannel.Text = str;
                        Refresh();
                    }));
                return;
            }

            showPannel.Text = str;
            Refresh();
        }

        /// <summary>
        /// Same path as the text-only overload, but it also applies foreground and background
        /// colours inside the same UI-thread step.
        /// </summary>
        public void SetStatusBarText(RenrodorStatusBarPannel pannel, string str, System.Drawing.Color fg, System.Drawing.Color bg)
        {
            var showPannel = getPannel(pannel);
            if (showPannel == null)
            {
                return;
            }

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate()
                    {
                        showPannel.Text = str;
                        showPannel.ForeColor = fg;
                        showPannel.BackColor = bg;
                        Refresh();
                    }));
                return;
            }

            showPannel.Text = str;
            showPannel.ForeColor = fg;
            showPannel.BackColor = bg;
            Refresh();
        }
    }
}
