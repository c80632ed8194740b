/*
 * Asks the user for a number to dial and, optionally, which originating extension to use, then
 * hands both back through static properties. A caller passes DoModal a map from display names to
 * address ids. DoModal resets the shared static fields, builds a fresh form, fills and preselects
 * the combo from the CTI interface settings, and blocks in ShowDialog. The OK and Cancel handlers
 * write the static results and close the form. DoModal then returns the stored result, so
 * AddressId and Destination are read only after it returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using log4net;
using System.Reflection;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public class MakeCallDialog : System.Windows.Forms.Form
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        static string address__;
        static string destination__;
        static Dictionary<string, string> addresses__;
        static MakeCallDialog dlg__;
        /// <summary>
        /// Starts as Cancel and is set to OK only by a successful OK click, so closing from the
        /// title bar, or an exception in DoModal, reports Cancel.
        /// </summary>
        private static System.Windows.Forms.DialogResult result__ = System.Windows.Forms.DialogResult.Cancel;
        
        /// <summary>
        /// Holds the id looked up in the map for the chosen combo entry; it stays empty when "Last
        /// available" or nothing is selected.
        /// </summary>
        public static string AddressId
        {
            get { return address__; }
        }
        public static string Destination
        {
            get { return destination__; }
        }

        public MakeCallDialog()
        {
            InitializeComponent();
            // Gives the destination box focus so the number can be typed at once.
            this.textBoxDestination.Select();
        }

        /// <summary>
        /// Returns result__ rather than ShowDialog's value, because the OK button carries no
        /// DialogResult and only the handlers decide the outcome. A null map throws at Count, which
        /// is logged and yields Cancel.
        /// </summary>
        public static System.Windows.Forms.DialogResult DoModal(Dictionary<string, string> addresses)
        {
            try
            {
                address__ = string.Empty;
                destination__ = string.Empty;
                result__ = System.Windows.Forms.DialogResult.Cancel;
                dlg__ = new MakeCallDialog();
                addresses__ = addresses;

                //populate the combo with incoming addresses
                if (addresses.Count > 0)
                {
                    // Ids are appended after the designer's "Last available" entry, so that entry
                    // stays at index 0 and the first key sits at index 1.
                    foreach (string id in addresses.Keys)
                        dlg__.comboBoxAddress.Items.Add(id);
                }

                string defaultExtension = RenrodorGlobalData.cti_interface__.DefaultOriginatingExtension;
                if (String.IsNullOrEmpty(defaultExtension))
                {
                    // this should select "Last available"
                    dlg__.comboBoxAddress.SelectedIndex = dlg__.comboBoxAddress.Items.IndexOf("Last available");
                }
                else
                {
                    // IndexOf returns -1 when the text is not an item, and a SelectedIndex of -1
                    // leaves nothing selected; buttonOK_Click treats that the same as index 0.
                    dlg__.comboBoxAddress.SelectedIndex = dlg__.comboBoxAddress.Items.IndexOf(defaultExtension);
                }
                // The combo keeps its preselection while disabled, and that selection is still
                // read on OK.
                if (!RenrodorGlobalData.cti_interface__.SupportOriginatingExtensionSelection)
                {
                    dlg__.comboBoxAddress.Enabled = false;
                }

                //run the dialog
                dlg__.ShowDialog();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("DoModal: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
            return result__;
        }
        
        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                address__ = string.Empty;
                // An empty destination returns before result__ is set and before Close, so the
                // dialog stays open.
                destination__ = dlg__.textBoxDestination.Text;
                
                //you need SOMEthing to call.. its no good without a destination
                if (String.IsNullOrEmpty(destination__)) return;

                //gets the index of the selected item. index '0' = 'Last Available'.. so leave empty and let TOIP do its thing
                if (dlg__.comboBoxAddress.SelectedIndex > 0)
                {
                    // For example, with keys "Desk" and "Phone" and index 2 selected, the text is
                    // "Phone" and AddressId becomes addresses["Phone"].
                    string addressName = dlg__.comboBoxAddress.GetItemText(dlg__.comboBoxAddress.SelectedItem);
                    // Avoid a missing key error if selected address doesn't exist
                    if (!addresses__.ContainsKey(addressName)) return;
                    address__ = addresses__[addressName];
                }

                // Set before Close so that DoModal, which resumes once ShowDialog returns, reports
                // OK.
                result__ = System.Windows.Forms.DialogResult.OK;
                dlg__.Close();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("buttonOK_Click: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }

        /// <summary>
        /// Also runs on Escape, because the form's CancelButton is this button.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            try
            {
                address__ = string.Empty;
                destination__ = string.Empty;
                result__ = System.Windows.Forms.DialogResult.Cancel;
                dlg__.Close();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("buttonCancel_Click: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.comboBoxAddress = new System.Windows.Forms.ComboBox();
            this.textBoxDestination = new System.Windows.Forms.TextBox();
            this.labelAddress = new System.Windows.Forms.Label();
            this.labelDestination = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.None;
            this.buttonOK.Location = new System.Drawing.Point(122, 111);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(203, 111);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // comboBoxAddress
            // 
            this.comboBoxAddress.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAddress.FormattingEnabled = true;
            this.comboBoxAddress.Items.AddRange(new object[] {
            "Last available"});
            this.comboBoxAddress.Location = new System.Drawing.Point(122, 30);
            this.comboBoxAddress.Name = "comboBoxAddress";
            this.comboBoxAddress.Size = new System.Drawing.Size(196, 21);
            this.comboBoxAddress.TabIndex = 2;
            // 
            // textBoxDestination
            // 
            this.textBoxDestination.Location = new System.Drawing.Point(122, 61);
            this.textBoxDestination.Name = "textBoxDestination";
            this.textBoxDestination.Size = new System.Drawing.Size(196, 20);
            this.textBoxDestination.TabIndex = 3;
            // 
            // labelAddress
            // 
            this.labelAddress.AutoSize = true;
            this.labelAddress.Location = new System.Drawing.Point(37, 35);
            this.labelAddress.Name = "labelAddress";
            this.labelAddress.Size = new System.Drawing.Size(78, 13);
            this.labelAddress.TabIndex = 4;
            this.labelAddress.Text = "Use Extension:";
            // 
            // labelDestination
            // 
            this.labelDestination.AutoSize = true;
            this.labelDestination.Location = new System.Drawing.Point(52, 63);
            this.labelDestination.Name = "labelDestination";
            this.labelDestination.Size = new System.Drawing.Size(63, 13);
            this.labelDestination.TabIndex = 5;
            this.labelDestination.Text = "Destination:";
            // 
            // MakeCallDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(346, 148);
            this.Controls.Add(this.labelDestination);
            this.Controls.Add(this.labelAddress);
            this.Controls.Add(this.textBoxDestination);
            this.Controls.Add(this.comboBoxAddress);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MakeCallDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Make an outbound call";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ComboBox comboBoxAddress;
        private System.Windows.Forms.TextBox textBoxDestination;
        private System.Windows.Forms.Label labelAddress;
        private System.Windows.Forms.Label labelDestination;
    }
}
