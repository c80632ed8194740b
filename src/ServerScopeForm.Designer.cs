namespace TorneLio
{
    partial class ServerScopeForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.messageList = new System.Windows.Forms.ListBox();
            this.ServerMessages = new System.Windows.Forms.CheckBox();
            this.ClientMessages = new System.Windows.Forms.CheckBox();
            this.ErrorMessages = new System.Windows.Forms.CheckBox();
            this.InformationMessages = new System.Windows.Forms.CheckBox();
            this.clearButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // messageList
            // 
            this.messageList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.messageList.FormattingEnabled = true;
            this.messageList.HorizontalScrollbar = true;
            this.messageList.Location = new System.Drawing.Point(4, 42);
            this.messageList.Margin = new System.Windows.Forms.Padding(2);
            this.messageList.Name = "messageList";
            this.messageList.Size = new System.Drawing.Size(792, 368);
            this.messageList.TabIndex = 0;
            // 
            // ServerMessages
            // 
            this.ServerMessages.AutoSize = true;
            this.ServerMessages.Checked = true;
            this.ServerMessages.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ServerMessages.Location = new System.Drawing.Point(52, 12);
            this.ServerMessages.Name = "ServerMessages";
            this.ServerMessages.Size = new System.Drawing.Size(128, 17);
            this.ServerMessages.TabIndex = 2;
            this.ServerMessages.Text = "CTI Server Messages";
            this.ServerMessages.UseVisualStyleBackColor = true;
            this.ServerMessages.CheckedChanged += new System.EventHandler(this.ServerMessages_CheckedChanged);
            // 
            // ClientMessages
            // 
            this.ClientMessages.AutoSize = true;
            this.ClientMessages.Checked = true;
            this.ClientMessages.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ClientMessages.Location = new System.Drawing.Point(234, 12);
            this.ClientMessages.Name = "ClientMessages";
            this.ClientMessages.Size = new System.Drawing.Size(170, 17);
            this.ClientMessages.TabIndex = 3;
            this.ClientMessages.Text = "Console Application Messages";
            this.ClientMessages.UseVisualStyleBackColor = true;
            this.ClientMessages.CheckedChanged += new System.EventHandler(this.ClientMessages_CheckedChanged);
            // 
            // ErrorMessages
            // 
            this.ErrorMessages.AutoSize = true;
            this.ErrorMessages.Checked = true;
            this.ErrorMessages.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ErrorMessages.Location = new System.Drawing.Point(462, 13);
            this.ErrorMessages.Name = "ErrorMessages";
            this.ErrorMessages.Size = new System.Drawing.Size(93, 17);
            this.ErrorMessages.TabIndex = 4;
            this.ErrorMessages.Text = "Error/Warning";
            this.ErrorMessages.UseVisualStyleBackColor = true;
            this.ErrorMessages.CheckedChanged += new System.EventHandler(this.ErrorMessages_CheckedChanged);
            // 
            // InformationMessages
            // 
            this.InformationMessages.AutoSize = true;
            this.InformationMessages.Checked = true;
            this.InformationMessages.CheckState = System.Windows.Forms.CheckState.Checked;
            this.InformationMessages.Location = new System.Drawing.Point(618, 12);
            this.InformationMessages.Name = "InformationMessages";
            this.InformationMessages.Size = new System.Drawing.Size(78, 17);
            this.InformationMessages.TabIndex = 5;
            this.InformationMessages.Text = "Information";
            this.InformationMessages.UseVisualStyleBackColor = true;
            this.InformationMessages.CheckedChanged += new System.EventHandler(this.InformationMessages_CheckedChanged);
            // 
            // clearButton
            // 
            this.clearButton.Location = new System.Drawing.Point(323, 424);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(75, 23);
            this.clearButton.TabIndex = 6;
            this.clearButton.Text = "Clear";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(405, 424);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 7;
            this.saveButton.Text = "Save...";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "log";
            this.saveFileDialog1.Filter = "Log files (*.log)|*.log|All files (*.*)|*.*";
            this.saveFileDialog1.Title = "Save Trace File";
            // 
            // ServerScopeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(802, 459);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.InformationMessages);
            this.Controls.Add(this.ErrorMessages);
            this.Controls.Add(this.ClientMessages);
            this.Controls.Add(this.ServerMessages);
            this.Controls.Add(this.messageList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "ServerScopeForm";
            this.Text = "Trace";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox messageList;
        private System.Windows.Forms.CheckBox ServerMessages;
        private System.Windows.Forms.CheckBox ClientMessages;
        private System.Windows.Forms.CheckBox ErrorMessages;
        private System.Windows.Forms.CheckBox InformationMessages;
        private System.Windows.Forms.Button clearButton;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    }
}
