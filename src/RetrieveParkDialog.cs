/*
 * Asks for the park extension of a parked call to retrieve, an optional originating extension and
 * whether to retrieve the call as a consult call, then hands the choices back through static
 * properties. DoModal resets the static results, builds a new dialog, fills and preselects the
 * address list from the passed dictionary and configuration, and blocks in ShowDialog. The button
 * handlers write the results and the result code into the same static fields. Callers read
 * AddressId, ParkExtension and ConsultRetrieveParkedCall after DoModal returns OK, because the
 * next DoModal call clears them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Data;

using System.Diagnostics.CodeAnalysis;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public partial class RetrieveParkDialog : Form
    {
        #region Data

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string address__;
		private static string parkextension__;
        private static bool consultUnpark__;
        /// <summary>
        /// Kept from the last DoModal call so buttonOK_Click can turn the key shown in the combo
        /// box into its address value.
        /// </summary>
        private static Dictionary<string, string> addresses__;

        private static System.Windows.Forms.DialogResult result__ = System.Windows.Forms.DialogResult.Cancel;

        private static RetrieveParkDialog dlg__;
        #endregion // Data

        #region Constructors/Destructors/Initializers
        public RetrieveParkDialog()
        {
            InitializeComponent();

			parkExtension.Select();
        }
        #endregion // Constructors/Destructors/Initializers

        #region Properties
        public static string AddressId
        {
            get { return address__; }
        }

		public static string ParkExtension
		{
			get { return parkextension__; }
		}

        public static bool ConsultRetrieveParkedCall
        {
            get { return consultUnpark__; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
		/// This method creates an instance of the form, sets the form's controls, and
		/// executes the dialog as a modal dialog returning the result code.
		/// </summary>
		public static DialogResult DoModal(Dictionary<string, string> addresses)
		{
			try
			{
                // Clears results left by an earlier call, so a Cancel or a logged exception
                // returns empty strings, false and Cancel.
                address__ = string.Empty;
				parkextension__ = string.Empty;
                consultUnpark__ = false;
                result__ = System.Windows.Forms.DialogResult.Cancel;
				
                dlg__ = new RetrieveParkDialog();
                addresses__ = addresses;

                //
                // Populate combobox
                //
                if (addresses.Count > 0)
                {
                    foreach (string key in addresses.Keys)
                    {
                        // Keys are appended after the designer's 'Last available' entry, which
                        // stays at index 0, so the first key lands at index 1.
                        dlg__.comboBoxAddress.Items.Add(key);
                    }
                }
                string address = CTIConfiguration.RetrieveParkExtension;
                if (string.IsNullOrEmpty(address))
                {
                    dlg__.comboBoxAddress.SelectedIndex = dlg__.comboBoxAddress.Items.IndexOf("Last available");
                }
                else
                {
                    // IndexOf returns -1 when the configured extension is not among the items, and
                    // setting SelectedIndex to -1 leaves nothing selected.
                    dlg__.comboBoxAddress.SelectedIndex = dlg__.comboBoxAddress.Items.IndexOf(address);
                }
                // Disable combobox, if CSTA server does not allow selecting originating extension.
                if (!RenrodorGlobalData.cti_interface__.SupportOriginatingExtensionSelection)
                {
                    dlg__.comboBoxAddress.Enabled = false;
                }

                // Preloads the check box from configuration; the user can change it for this call
                // only.
                dlg__.consultUnparkCheckBox.Checked = CTIConfiguration.ConsultRetrieveParkedCall;

				dlg__.ShowDialog();
			}
			catch (Exception exc)
			{
				log.Error(string.Format("DoModal: {0} = {1}", exc.GetType().ToString(), exc.Message));
			}
			return result__;
		}

        #endregion // Methods

        #region Delegates

        private void buttonOK_Click(object sender, EventArgs e)
		{
			try
			{
                address__ = string.Empty;
				parkextension__ = dlg__.parkExtension.Text;
                // An empty extension returns without closing, so the dialog stays open with
                // result__ still Cancel and OK can be pressed again.
                if (string.IsNullOrEmpty(parkextension__))
                {
                    return;
                }
                // Originating extension is optional
                if (dlg__.comboBoxAddress.SelectedIndex > 0)
                {
                    // Index 0 is 'Last available' and -1 means no selection; both skip this block
                    // and leave AddressId empty. Otherwise the shown key is mapped to its value,
                    // so key 'Desk' with value '4711' gives AddressId '4711'.
                    string text = dlg__.comboBoxAddress.GetItemText(dlg__.comboBoxAddress.SelectedItem);
                    if (!addresses__.ContainsKey(text))
                    {
                        // A key missing from the dictionary also returns without closing, leaving
                        // the result at Cancel.
                        return;
                    }
                    address__ = addresses__[text];
                }
                // Override consult retrieve parked call.
                if (dlg__.consultUnparkCheckBox.Checked)
                {
                    consultUnpark__ = true;
                }
                else
                {
                    consultUnpark__ = false;
                }
                result__ = System.Windows.Forms.DialogResult.OK;
                // Closing ends ShowDialog; DoModal then returns result__, not the form's own
                // DialogResult.
                dlg__.Close();
			}
			catch (Exception exc)
			{
				log.Error(string.Format("buttonOK_Click: {0} = {1}", exc.GetType().ToString(), exc.Message));
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			try
			{
                // consultUnpark__ needs no reset here, because only the OK path that closes the
                // dialog changes it and DoModal resets it to false.
                address__ = string.Empty;
				parkextension__ = string.Empty;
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
