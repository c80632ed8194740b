/*
 * Collects a park extension and a free-text park message in a modal form and exposes them through
 * static properties. DoModal clears the shared static fields, optionally replaces the window
 * title, and blocks in ShowDialog. The OK handler copies both text boxes and sets OK, while Cancel
 * clears them. Callers read ParkExtension and ParkMessage after DoModal returns, and both stay
 * empty unless the result is OK.
 */
using System;
using System.Reflection;
using log4net;
using System.Diagnostics.CodeAnalysis;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public class ParkDialog : System.Windows.Forms.Form
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string parkextension__;
        private static string parkmessage__;
        private static ParkDialog dlg__;
        /// <summary>
        /// Defaults to Cancel, and only the OK handler sets OK, so closing from the title bar or
        /// with Escape also reports Cancel.
        /// </summary>
        private static System.Windows.Forms.DialogResult result__ = System.Windows.Forms.DialogResult.Cancel;

        public static string ParkMessage { get { return parkmessage__; } }
        public static string ParkExtension { get { return parkextension__; } }

        public ParkDialog()
        {
            InitializeComponent();
            // Focus starts on the extension box, the first field to fill.
            this.parkExtension.Select();
        }

        public static System.Windows.Forms.DialogResult DoModal(string title)
        {
            try
            {
                parkextension__ = string.Empty;
                parkmessage__ = string.Empty;
                result__ = System.Windows.Forms.DialogResult.Cancel;

                dlg__ = new ParkDialog();
                // A null, empty or all-whitespace title keeps the designer caption "Park".
                if (!string.IsNullOrWhiteSpace(title))
                {
                    dlg__.Text = title;
                }
                dlg__.ShowDialog();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("DoModal: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
            // Returns the result set by the handlers, not ShowDialog's value; an exception is
            // logged and leaves Cancel.
            return result__;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing is checked here, so an empty extension or message comes back with OK
                // exactly as typed.
                parkextension__ = dlg__.parkExtension.Text;
                parkmessage__ = dlg__.parkMessage.Text;

                result__ = System.Windows.Forms.DialogResult.OK;
                dlg__.Close();

            }
            catch (Exception ex)
            {
                log.Error(string.Format("buttonOK_Click: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            try
            {
                parkextension__ = string.Empty;
                parkmessage__ = string.Empty;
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
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.parkExtension = new System.Windows.Forms.TextBox();
            this.extensionLabel = new System.Windows.Forms.Label();
            this.parkMessage = new System.Windows.Forms.TextBox();
            this.messageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(231, 176);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 15;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(150, 176);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 14;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // parkExtension
            // 
            this.parkExtension.Location = new System.Drawing.Point(100, 18);
            this.parkExtension.Name = "parkExtension";
            this.parkExtension.Size = new System.Drawing.Size(196, 20);
            this.parkExtension.TabIndex = 13;
            // 
            // extensionLabel
            // 
            this.extensionLabel.AutoSize = true;
            this.extensionLabel.Location = new System.Drawing.Point(13, 21);
            this.extensionLabel.Name = "extensionLabel";
            this.extensionLabel.Size = new System.Drawing.Size(81, 13);
            this.extensionLabel.TabIndex = 16;
            this.extensionLabel.Text = "Park Extension:";
            // 
            // parkMessage
            // 
            this.parkMessage.Location = new System.Drawing.Point(100, 45);
            this.parkMessage.Multiline = true;
            this.parkMessage.Name = "parkMessage";
            this.parkMessage.Size = new System.Drawing.Size(345, 111);
            this.parkMessage.TabIndex = 17;
            // 
            // messageLabel
            // 
            this.messageLabel.AutoSize = true;
            this.messageLabel.Location = new System.Drawing.Point(16, 48);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(78, 13);
            this.messageLabel.TabIndex = 18;
            this.messageLabel.Text = "Park Message:";
            // 
            // ParkDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(457, 215);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.parkMessage);
            this.Controls.Add(this.extensionLabel);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.parkExtension);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParkDialog";
            this.Text = "Park";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.TextBox parkExtension;
        private System.Windows.Forms.Label extensionLabel;
        private System.Windows.Forms.TextBox parkMessage;
        private System.Windows.Forms.Label messageLabel;
    }
}
