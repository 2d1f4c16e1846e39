/*
 * Shows a fixed notice that a newer version exists, with one OK button that closes it. The message
 * is set in InitializeComponent; the form takes no version number.
 */
using System;
using System.Windows.Forms;

namespace JapaneseTool
{
    /// <summary>
    /// Shown by the update check when the server names a version above the program's own.
    /// </summary>
    public class UpdateAvailableForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Button okButton;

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
            this.messageLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(13, 13);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(267, 40);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "A newer version of the Japanese Tool is available.";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(109, 60);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // UpdateAvailableForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 95);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.messageLabel);
            this.Name = "UpdateAvailableForm";
            this.Text = "Update Available";
            this.ResumeLayout(false);
        }

        public UpdateAvailableForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Enter also runs this handler, since okButton is the form's AcceptButton.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
