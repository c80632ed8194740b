using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public partial class ReasonCodeDialog : Form
    {
        private readonly static log4net.ILog log = log4net.LogManager.GetLogger(
                                                        MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The result lives in static fields, so only one dialog can be in use at a time.
        /// </summary>
        private static string reasonCode__;      // reason code return value

        public static string ReasonCode
        {
            get {
                return reasonCode__;
            }
        }

        /// <summary>
        /// Cancel is the default, so closing by any route other than OK reports Cancel.
        /// </summary>
        private static DialogResult result__ = DialogResult.Cancel;
        private static ReasonCodeDialog dlg__;                  // reference to this dialog box

        /// <summary>
        /// dialog box constructor
        /// </summary>
        public ReasonCodeDialog()
        {
            InitializeComponent();

            textBoxReasonCode.Select();
        }

        /// <summary>
        /// Perform a modal reason code dialog box
        /// </summary>
        /// <returns></returns>
        public static DialogResult DoModal()
        {
            // Resets the result, shows the dialog and returns OK only when the OK button was used.
            // The Cancel button, Escape or the close box all give Cancel with an empty code.
            try
            {
                // Reset reasonCode return value
                reasonCode__ = string.Empty;
                result__ = DialogResult.Cancel;

                // Create a dialog instance
                dlg__ = new ReasonCodeDialog();

                // Show the dialog box modal
                dlg__.ShowDialog();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("DoModal: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }

            // The value returned is result__ set by the button handlers, not the return value of
            // ShowDialog.
            return result__;
        }

        /// <summary>
        /// Accept the entered reason code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                // The text is read through dlg__, the instance that DoModal created.
                reasonCode__ = dlg__.textBoxReasonCode.Text;

                result__ = DialogResult.OK;

                dlg__.Close();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("buttonOK_Click: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }

        /// <summary>
        /// Perform a cancel operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // The code is cleared so that a cancel never returns text typed earlier.
                reasonCode__ = string.Empty;

                result__ = DialogResult.Cancel;

                dlg__.Close();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("buttonCancel_Click: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }
    }
}
