using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

using Renrodor_CSTA2OAI;
using System.Diagnostics.CodeAnalysis;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public partial class ReasonCodesListDialog : Form
    {
        #region Data

        /// <summary>
        /// Logger named after this class, so log4net configuration can filter this dialog's output
        /// separately.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Results live in static fields so callers read them through the static properties after
        /// DoModal returns; only one dialog can be in use at a time.
        /// </summary>
        private static string reasonCode__;
        /// <summary>
        /// Reset to Cancel at the start of each DoModal call, so a call returns Cancel unless a
        /// button handler sets it again during that call.
        /// </summary>
        private static System.Windows.Forms.DialogResult result__ = System.Windows.Forms.DialogResult.Cancel;

        private static ReasonCodesListDialog dlg__;
        #endregion // Data

        #region Constructors/Destructors/Initializers
        public ReasonCodesListDialog()
        {
            InitializeComponent();
        }
        #endregion // Constructors/Destructors/Initializers

        #region Properties
        /// <summary>
        /// Empty after Cancel or after a DoModal call that ends without OK; otherwise the code text
        /// from the first column of the selected row.
        /// </summary>
        public static string ReasonCode
        {
            get { return reasonCode__; }
        }

        #endregion // Properties

        #region Methods
        /// <summary>
		/// This method creates an instance of the form, sets the form's controls, and
		/// executes the dialog as a modal dialog returning the result code.
		/// </summary>
		public static DialogResult DoModal(string title, List<ReasonCode> reasons)
		{
			try
			{
                // Cleared before the dialog is built so a stale code from an earlier call is never
                // reported.
                reasonCode__ = string.Empty;
				result__ = System.Windows.Forms.DialogResult.Cancel;
				dlg__ = new ReasonCodesListDialog();

				if (!string.IsNullOrEmpty(title))
				{
					log.Debug(string.Format("DoModal: Set dialog title '{0}'", title));
					dlg__.Text = title;
				}

				// A fresh dialog has an empty list; clearing again keeps the list to exactly the
				// passed reasons.
				dlg__.reasonCodesListView.Items.Clear();

				// A null or empty list still shows the dialog, with nothing to pick, so OK does
				// nothing and only Cancel closes it.
				if ((reasons != null) && (reasons.Count > 0))
				{
					foreach (ReasonCode reason in reasons)
					{
						ListViewItem item = new ListViewItem(new String[] { reason.Code.ToString(), reason.Info });
						// The item key is the code text, so codes that appear twice share one key.
						item.Name = reason.Code.ToString();
						log.Debug(string.Format("DoModal: add reason[{0}] '{1}'", reason.Code.ToString(), reason.Info));
						dlg__.reasonCodesListView.Items.Add(item);
					}
				}

				dlg__.ShowDialog();
			}
			catch (Exception exc)
			{
				log.Error(string.Format("DoModal: {0} = {1}", exc.GetType().ToString(), exc.Message));
			}
			// Also returned when an exception was logged, in which case it holds Cancel unless
			// a button press in this call set it.
			return result__;
		}

        #endregion // Methods

        #region Delegates

        private void buttonOK_Click(object sender, EventArgs e)
		{
			try
			{
                // With MultiSelect off, at most one row is selected; OK with no selection leaves
                // the dialog open.
                if (dlg__.reasonCodesListView.SelectedItems.Count > 0)
                {
                    // SubItems[0] is the first column, the code, not the description.
                    reasonCode__ = dlg__.reasonCodesListView.SelectedItems[0].SubItems[0].Text;
                    log.Debug(string.Format("buttonOK_Click: selected reason code '{0}'", reasonCode__));
                    result__ = System.Windows.Forms.DialogResult.OK;
                    dlg__.Close();
                }
			}
			catch (Exception exc)
			{
				log.Error(string.Format("buttonOK_Click: {0} = {1}", exc.GetType().ToString(), exc.Message));
			}
		}

		/// <summary>
		/// Also runs for Escape, because this button is the form's CancelButton.
		/// </summary>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			try
			{
				reasonCode__ = string.Empty;
				result__ = System.Windows.Forms.DialogResult.Cancel;
                dlg__.Close();
			}
			catch (Exception exc)
			{
				log.Error(string.Format("buttonCancel_Click: {0} = {1}", exc.GetType().ToString(), exc.Message));
			}
		}

        #endregion // Delegates
    }
}
