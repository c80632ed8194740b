/*
 * Collects a free-text park message in a modal dialog. DoModal resets the static message and
 * result, builds a new dialog and blocks in ShowDialog; the button handlers write the typed text
 * and the outcome into those static fields before closing, and DoModal then returns the stored
 * result while ParkMessage exposes the text. Because the fields are static, the values read after
 * DoModal belong to the most recently closed dialog.
 */
using log4net;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Forms;

namespace TorneLio
{
  /// <summary>
  /// Summary description for CompleteParkDialog.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public class CompleteParkDialog : System.Windows.Forms.Form
  {
    private static CompleteParkDialog dlg__;
    private static System.Windows.Forms.DialogResult result__ = DialogResult.Cancel;
    private static string parkMessage__;

    public static string ParkMessage { get { return parkMessage__; } }

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;

    private System.Windows.Forms.Label labelText;
    private System.Windows.Forms.TextBox parkMessageTextBox;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public CompleteParkDialog()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      parkMessageTextBox.Select();
    }

    public static DialogResult DoModal(string title)
    {
      try
      {
        // clear park message and result.
        parkMessage__ = String.Empty;
        // Starting from Cancel means that closing the window any way other than OK, such as with
        // the title-bar close box, returns Cancel with an empty message.
        result__ = DialogResult.Cancel;

        // show modal message dialog
        dlg__ = new CompleteParkDialog();
        if (!String.IsNullOrWhiteSpace(title))
        {
          dlg__.Text = title;
        }
        dlg__.ShowDialog();
      }
      catch (Exception x)
      {
        log.Error(string.Format("DoModal: {0} = {1}", x.GetType().ToString(), x.Message));
      }
      // The value comes from result__, which the handlers set, not from ShowDialog's return; if
      // building or showing the dialog throws, the error is logged and Cancel is returned.
      return result__;
    }

    private void buttonOK_Click(object sender, EventArgs e)
    {
      try
      {
        // Reads through the static dlg__, which DoModal set to this same dialog instance.
        parkMessage__ = dlg__.parkMessageTextBox.Text;
        result__ = DialogResult.OK;
        dlg__.Close();
      }
      catch (Exception x)
      {
        log.Error(string.Format("buttonOK_Click: {0} = {1}", x.GetType().ToString(), x.Message));
      }
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
      try
      {
        parkMessage__ = String.Empty;
        result__ = DialogResult.Cancel;
        dlg__.Close();
      }
      catch (Exception x)
      {
        log.Error(string.Format("buttonCancel_Click: {0} = {1}", x.GetType().ToString(), x.Message));
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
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
      this.labelText = new System.Windows.Forms.Label();
      this.parkMessageTextBox = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // buttonOK
      // 
      this.buttonOK.Location = new System.Drawing.Point(196, 164);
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
      this.buttonCancel.Location = new System.Drawing.Point(277, 164);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 1;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // labelText
      // 
      this.labelText.AutoSize = true;
      this.labelText.Location = new System.Drawing.Point(33, 9);
      this.labelText.Name = "labelText";
      this.labelText.Size = new System.Drawing.Size(78, 13);
      this.labelText.TabIndex = 2;
      this.labelText.Text = "Park Message:";
      // 
      // parkMessageTextBox
      // 
      this.parkMessageTextBox.Location = new System.Drawing.Point(120, 12);
      this.parkMessageTextBox.Multiline = true;
      this.parkMessageTextBox.Name = "parkMessageTextBox";
      this.parkMessageTextBox.Size = new System.Drawing.Size(403, 132);
      this.parkMessageTextBox.TabIndex = 3;
      // 
      // CompleteParkDialog
      // 
      this.AcceptButton = this.buttonOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(549, 206);
      this.Controls.Add(this.parkMessageTextBox);
      this.Controls.Add(this.labelText);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "CompleteParkDialog";
      this.Text = "Complete Park Dialog";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
