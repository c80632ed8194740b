/*
 * A WinForms button whose colour, enabled, label and visibility setters can be called from any
 * thread. Each setter checks InvokeRequired and, off the UI thread, runs the assignment through a
 * blocking Invoke; on the UI thread it assigns directly. Any exception is logged with its type and
 * message and then swallowed, so callers never see a failure.
 */
using log4net;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace TorneLio
{
	[ExcludeFromCodeCoverage]
	public class RenrodorButton : Button, IRenrodorButton
	{
		protected static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		public void SetButtonColor(Color fg, Color bg)
		{
			try
			{
				// Invoke waits for the UI thread to run the delegate, so both colours are applied
				// when this returns.
				if (this.InvokeRequired)
					this.Invoke(new MethodInvoker(delegate { this.ForeColor = fg; this.BackColor = bg;}));
				else
				{
					this.ForeColor = fg;
					this.BackColor = bg;
				}
			}
			catch (Exception e)
			{
				log.Error(string.Format("SetButtonColor: {0} = {1}", e.GetType().ToString(), e.Message)); 
			}
		}

		public void SetButtonEnable(bool enableFlag)
		{
			try
			{
				if (this.InvokeRequired)
					this.Invoke(new MethodInvoker(delegate { this.Enabled = enableFlag; }));
				else
					this.Enabled = enableFlag;
			}
			catch (Exception e)
			{
				log.Error(string.Format("SetButtonEnable: {0} = {1}", e.GetType().ToString(), e.Message)); 
			}
		}

		public void SetButtonLabel(string label)
		{
			try
			{
				if (this.InvokeRequired)
					this.Invoke(new MethodInvoker(delegate { this.Text = label; }));
				else
					this.Text = label;
			}
			catch (Exception e)
			{
				log.Error(string.Format("SetButtonLabel: {0} = {1}", e.GetType().ToString(), e.Message)); 
			}
		}

		public void SetButtonVisible(bool visibleFlag)
		{
			try
			{
				if (this.InvokeRequired)
					this.Invoke(new MethodInvoker(delegate { this.Visible = visibleFlag; }));
				else
					this.Visible = visibleFlag;
			}
			catch (Exception e)
			{
				log.Error(string.Format("SetButtonVisible: {0} = {1}", e.GetType().ToString(), e.Message)); 
			}
		}
	}
}
