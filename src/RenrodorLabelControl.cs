/*
 * A WinForms label whose IRenrodorLabel methods let any thread read or set its text: each checks
 * InvokeRequired and, off the UI thread, runs the property access through a blocking Invoke on the
 * control's own thread.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using log4net;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public class RenrodorLabelControl : Label, IRenrodorLabel
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region .. IRenrodorLabel Members ..
        /// <summary>
        /// The delegate writes str on the UI thread, and Invoke waits for it to finish, so str
        /// holds the text when it is returned; any failure is logged and empty text is returned.
        /// </summary>
        public string GetText()
        {
            try
            {
                string str = string.Empty;
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        str = this.Text;
                    }));
                }
                else
                {
                    str = this.Text;
                }
                return str;
            }
            catch (Exception e)
            {
                log.Error(string.Format("RenrodorLabelControl.GetText: {0} = {1}", e.GetType().ToString(), e.Message));
            }
            return string.Empty;
        }

        /// <summary>
        /// Update and Refresh repaint the label right away instead of waiting for a queued paint
        /// message; errors, for example from a disposed control, are logged and not thrown.
        /// </summary>
        public void SetText(string text)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        this.Text = text;
                        this.Update();
                        this.Refresh();
                    }));
                }
                else
                {
                    this.Text = text;
                    this.Update();
                    this.Refresh();
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("RenrodorLabelControl.SetText: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }
        #endregion
    }
}
