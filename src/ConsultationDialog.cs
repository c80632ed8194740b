/*
 * Asks for a phone number in a modal dialog and hands it back through static fields. DoModal
 * clears the stored destination and result, creates a fresh dialog and blocks in ShowDialog until
 * a button handler records the outcome and closes it; the result then comes from result__ and the
 * number from Destination.
 */
using log4net;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Forms;

namespace TorneLio
{
  /// <summary>
  /// Summary description for ConsultationDialog.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public class ConsultationDialog : System.Windows.Forms.Form
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private static ConsultationDialog dlg__;
    private static System.Windows.Forms.DialogResult result__ = DialogResult.Cancel;
    private static string destination__;

    public static string Destination { get { return destination__; } }

    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;

    private System.Windows.Forms.TextBox textBoxDestination;
    private System.Windows.Forms.Label labelDestination;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public ConsultationDialog()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      // Selecting the number box makes it the active control, and because OK is the form's
      // AcceptButton, pressing Enter runs the OK handler.
      textBoxDestination.Select();
    }

    public static DialogResult DoModal(string title)
    {
      try
      {
        // clear destination and result.
        destination__ = String.Empty;
        // Cancel stays the answer unless OK closes the dialog with a non-empty number, so the
        // close box or Escape yields Cancel with an empty destination.
        result__ = DialogResult.Cancel;

        // show modal message dialog
        dlg__ = new ConsultationDialog();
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
      // If creating or showing the dialog throws, the error is logged and the reset Cancel result
      // is returned.
      return result__;
    }

    private void buttonOK_Click(object sender, EventArgs e)
    {
      try
      {
        destination__ = dlg__.textBoxDestination.Text;
        // An empty entry leaves the dialog open with the result unchanged; the OK button's
        // DialogResult of None keeps the form from closing on its own, so the user can still type
        // a number or cancel.
        if (String.IsNullOrEmpty(destination__))
        {
          return;
        }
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
        destination__ = String.Empty;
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
      this.labelDestination = new System.Windows.Forms.Label();
      this.textBoxDestination = new System.Windows.Forms.TextBox();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.buttonOK = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // labelDestination
      // 
      this.labelDestination.AutoSize = true;
      this.labelDestination.Location = new System.Drawing.Point(25, 28);
      this.labelDestination.Name = "labelDestination";
      this.labelDestination.Size = new System.Drawing.Size(81, 13);
      this.labelDestination.TabIndex = 4;
      this.labelDestination.Text = "Phone Number:";
      // 
      // textBoxDestination
      // 
      this.textBoxDestination.Location = new System.Drawing.Point(112, 26);
      this.textBoxDestination.Name = "textBoxDestination";
      this.textBoxDestination.Size = new System.Drawing.Size(196, 20);
      this.textBoxDestination.TabIndex = 3;
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(176, 72);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 2;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // buttonOK
      // 
      this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.None;
      this.buttonOK.Location = new System.Drawing.Point(95, 72);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(75, 23);
      this.buttonOK.TabIndex = 1;
      this.buttonOK.Text = "OK";
      this.buttonOK.UseVisualStyleBackColor = true;
      this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
      // 
      // ConsultationDialog
      // 
      this.AcceptButton = this.buttonOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(347, 114);
      this.Controls.Add(this.labelDestination);
      this.Controls.Add(this.textBoxDestination);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ConsultationDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Consultation Dialog";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
