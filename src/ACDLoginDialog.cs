/*
 * Shows a modal login form and hands the entered agent ID, password and ACD group back through
 * static fields. DoModal clears those fields, builds a new form, keeps it in dlg__ and blocks in
 * ShowDialog. The OK and Cancel handlers fill or clear the fields, set result__ and close the
 * form, and DoModal then returns result__. Because all state is static, only one dialog can be in
 * use at a time, and callers read the properties after DoModal returns.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public class ACDLoginDialog : Form
    {
        /// <summary>
        /// Read these after DoModal returns; they hold empty strings when the dialog was cancelled.
        /// </summary>
        public static string AgentId
        {
            get { return agentId__; }
        }

        public static string AgentPassword
        {
            get { return agentPassword__; }
        }

        public static string ACDGroup
        {
            get { return acdGroup__; }
        }

        public ACDLoginDialog()
        {
            InitializeComponent();

            // Puts the caret in the agent ID box so the user can type at once.
            this.textBoxAgentId.Select();
        }

        public static DialogResult DoModal()
        {
            try
            {
                // Clears the last run's values so a cancel or an exception never hands back old
                // credentials.
                agentId__ = string.Empty;
                agentPassword__ = string.Empty;
                acdGroup__ = string.Empty;
                result__ = DialogResult.Cancel;

                // Sets dlg__ before showing the form, because the button handlers read the text
                // boxes through dlg__.
                dlg__ = new ACDLoginDialog();

                // The value ShowDialog returns is not used; result__ decides the outcome, and it
                // stays Cancel if the window is closed some other way.
                dlg__.ShowDialog();
            }
            catch (Exception exc)
            {
                log.Error(string.Format("DoModal: {0} = {1}", exc.GetType().ToString(), exc.Message));
            }
            return result__;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                agentId__ = dlg__.textBoxAgentId.Text;
                agentPassword__ = dlg__.textBoxPassword.Text;
                acdGroup__ = dlg__.textBoxACDGroup.Text;

                // An empty agent ID leaves the dialog open, but the three fields already hold the
                // typed text.
                if (string.IsNullOrEmpty(agentId__))
                {
                    return;
                }

                // Set before Close so DoModal sees OK once ShowDialog returns.
                result__ = DialogResult.OK;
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
                agentId__ = string.Empty;
                agentPassword__ = string.Empty;
                acdGroup__ = string.Empty;

                result__ = DialogResult.Cancel;
                dlg__.Close();
            }
            catch (Exception exc)
            {
                log.Error(string.Format("buttonCancel_Click: {0} = {1}", exc.GetType().ToString(), exc.Message));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelPassword = new System.Windows.Forms.Label();
            this.labelAgentId = new System.Windows.Forms.Label();
            this.labelACDGroup = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxAgentId = new System.Windows.Forms.TextBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxACDGroup = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(67, 56);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 7;
            this.labelPassword.Text = "Password:";
            // 
            // labelAgentId
            // 
            this.labelAgentId.AutoSize = true;
            this.labelAgentId.Location = new System.Drawing.Point(38, 28);
            this.labelAgentId.Name = "labelAgentId";
            this.labelAgentId.Size = new System.Drawing.Size(85, 13);
            this.labelAgentId.TabIndex = 6;
            this.labelAgentId.Text = "Agent ID/Name:";
            // 
            // labelACDGroup
            // 
            this.labelACDGroup.AutoSize = true;
            this.labelACDGroup.Location = new System.Drawing.Point(59, 83);
            this.labelACDGroup.Name = "labelACDGroup";
            this.labelACDGroup.Size = new System.Drawing.Size(64, 13);
            this.labelACDGroup.TabIndex = 8;
            this.labelACDGroup.Text = "ACD Group:";
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(109, 129);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 9;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(190, 129);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 10;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // textBoxAgentId
            // 
            this.textBoxAgentId.Location = new System.Drawing.Point(138, 26);
            this.textBoxAgentId.Name = "textBoxAgentId";
            this.textBoxAgentId.Size = new System.Drawing.Size(200, 20);
            this.textBoxAgentId.TabIndex = 11;
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(138, 52);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(200, 20);
            this.textBoxPassword.TabIndex = 12;
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // textBoxACDGroup
            // 
            this.textBoxACDGroup.Location = new System.Drawing.Point(138, 78);
            this.textBoxACDGroup.Name = "textBoxACDGroup";
            this.textBoxACDGroup.Size = new System.Drawing.Size(200, 20);
            this.textBoxACDGroup.TabIndex = 13;
            // 
            // ACDLoginDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(350, 162);
            this.Controls.Add(this.textBoxACDGroup);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.textBoxAgentId);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelACDGroup);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.labelAgentId);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ACDLoginDialog";
            this.Text = "ACD Login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // Fields
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        static string agentId__;
        static string agentPassword__;
        static string acdGroup__;
        static DialogResult result__ = DialogResult.Cancel;
        /// <summary>
        /// The dialog made by the latest DoModal call.
        /// </summary>
        static ACDLoginDialog dlg__;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label labelAgentId;
        private System.Windows.Forms.Label labelACDGroup;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TextBox textBoxAgentId;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.TextBox textBoxACDGroup;

    }
}
