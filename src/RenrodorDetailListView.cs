using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Renrodor_CSTA2OAI;

namespace TorneLio
{
	/// <summary>
	/// This is the Details Cumtom List View Control implemenation
	/// </summary>
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public class RenrodorDetailListView : ListView, IDetailListView
	{
		/// <summary>
		/// Logger named after this control's type; both methods report failures through it instead
		/// of throwing.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public void ClearCallDetailInformation()
		{
			try
			{
				// Controls must be touched only on the thread that created them, so calls from
				// other threads are marshalled with a blocking Invoke.
				if (InvokeRequired)
				{
					Invoke(new MethodInvoker(() =>
					{
						this.Items.Clear();
						this.Update();
						this.Refresh();
					}));
				}
				else
				{
					this.Items.Clear();
					this.Update();
					this.Refresh();
				}
			}
			catch (Exception exCore)
			{
				// Any exception is logged and swallowed, so callers never see a failure.
				log.Error($"ClearCallDetailInformation: {exCore.GetType().ToString()} = {exCore.Message}");
			} // try/catch
		}
		/// <summary>
		/// Replaces every row with one two-column item per entry, Name first and Value second, in
		/// list order.
		/// </summary>
		public void UpdateCallDetailInformation(List<CallInformation> infolist)
		{
			try
			{
				System.Windows.Forms.ListViewItem newitem = null;
				string[] newrow = new string[2];
				// The same UI-thread marshalling as the clear method applies here.
				if (this.InvokeRequired)
				{
					Invoke(new MethodInvoker(() =>
					{
						// Rows are cleared before the loop, so a null infolist throws inside it
						// and leaves the view empty, with the error logged.
						this.Items.Clear();
						foreach (CallInformation info in infolist)
						{
							newrow[0] = info.Name;
							newrow[1] = info.Value;
							newitem = new System.Windows.Forms.ListViewItem(newrow);
							if (newitem != null)
							{
								this.Items.Add(newitem);
							}
						}
						this.Update();
						this.Refresh();
					}));
				}
				else
				{
					this.Items.Clear();
					foreach (CallInformation info in infolist)
					{
						newrow[0] = info.Name;
						newrow[1] = info.Value;
						newitem = new System.Windows.Forms.ListViewItem(newrow);
						if (newitem != null)
						{
							this.Items.Add(newitem);
						}
					}
					// Update paints pending invalid areas; Refresh then redraws the whole control.
					this.Update();
					this.Refresh();
				}
			}
			catch (Exception exCore)
			{
				log.Error($"UpdateCallDetailInformation: {exCore.GetType().ToString()} = {exCore.Message}");
			} // try/catch
		}
	} // End class
} // Namespace
