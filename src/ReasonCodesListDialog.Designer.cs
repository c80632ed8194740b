namespace TorneLio
{
    partial class ReasonCodesListDialog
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
            this.reasonCodesListView = new System.Windows.Forms.ListView();
            this.reasonCodeHeader = new System.Windows.Forms.ColumnHeader();
            this.descriptionHeader = new System.Windows.Forms.ColumnHeader();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // reasonCodesListView
            // 
            this.reasonCodesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.reasonCodeHeader,
            this.descriptionHeader});
            this.reasonCodesListView.FullRowSelect = true;
            this.reasonCodesListView.GridLines = true;
            this.reasonCodesListView.HideSelection = false;
            this.reasonCodesListView.Location = new System.Drawing.Point(13, 13);
            this.reasonCodesListView.MultiSelect = false;
            this.reasonCodesListView.Name = "reasonCodesListView";
            this.reasonCodesListView.Size = new System.Drawing.Size(649, 200);
            this.reasonCodesListView.TabIndex = 0;
            this.reasonCodesListView.UseCompatibleStateImageBehavior = false;
            this.reasonCodesListView.View = System.Windows.Forms.View.Details;
            // 
            // reasonCodeHeader
            // 
            this.reasonCodeHeader.Text = "Reason Code";
            this.reasonCodeHeader.Width = 92;
            // 
            // descriptionHeader
            // 
            this.descriptionHeader.Text = "Description";
            this.descriptionHeader.Width = 552;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(340, 226);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 12;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(259, 226);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 11;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // ReasonCodesListDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(674, 261);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.reasonCodesListView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReasonCodesListDialog";
            this.Text = "Reason Codes";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView reasonCodesListView;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.ColumnHeader reasonCodeHeader;
        private System.Windows.Forms.ColumnHeader descriptionHeader;
    }
}
