/*
 * Shows a dialog where the user either agrees to network checks or picks a startup-check and
 * upload setting, and saves the result through UserPreferences.SetNetworkPreferences when it
 * closes. The agree box drives the form: checked, it disables and clears both radio groups;
 * unchecked, it enables them with the ask and upload options preselected. Choosing ask swaps OK
 * for one-time buttons that set canCheckThisTime before closing.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace JapaneseTool
{
    public class NetPreferencesForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.CheckBox agreeBox;
        private System.Windows.Forms.GroupBox checkGroup;
        private System.Windows.Forms.RadioButton autocheckAskBox;
        private System.Windows.Forms.RadioButton autocheckOffBox;
        private System.Windows.Forms.GroupBox uploadGroup;
        private System.Windows.Forms.RadioButton uploadEveryTimeBox;
        private System.Windows.Forms.RadioButton uploadOffBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button checkOnceButton;
        private System.Windows.Forms.Button skipOnceButton;

        #region Class interface
        /// <summary>
        /// Read after the form closes: true if agree is checked at closing or Check this time was
        /// clicked, false after Skip this time.
        /// </summary>
        public bool canCheckThisTime;
        #endregion // Class interface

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetPreferencesForm));
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.agreeBox = new System.Windows.Forms.CheckBox();
            this.checkGroup = new System.Windows.Forms.GroupBox();
            this.autocheckAskBox = new System.Windows.Forms.RadioButton();
            this.autocheckOffBox = new System.Windows.Forms.RadioButton();
            this.uploadGroup = new System.Windows.Forms.GroupBox();
            this.uploadEveryTimeBox = new System.Windows.Forms.RadioButton();
            this.uploadOffBox = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.checkOnceButton = new System.Windows.Forms.Button();
            this.skipOnceButton = new System.Windows.Forms.Button();
            this.checkGroup.SuspendLayout();
            this.uploadGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(13, 13);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(267, 120);
            this.textBox1.TabIndex = 0;
            this.textBox1.Text = resources.GetString("textBox1.Text");
            // 
            // agreeBox
            // 
            this.agreeBox.AutoSize = true;
            this.agreeBox.Location = new System.Drawing.Point(13, 140);
            this.agreeBox.Name = "agreeBox";
            this.agreeBox.Size = new System.Drawing.Size(83, 17);
            this.agreeBox.TabIndex = 1;
            this.agreeBox.Text = "Yes, I agree";
            this.agreeBox.UseVisualStyleBackColor = true;
            this.agreeBox.CheckedChanged += new System.EventHandler(this.agreeBox_CheckedChanged);
            // 
            // checkGroup
            // 
            this.checkGroup.Controls.Add(this.autocheckAskBox);
            this.checkGroup.Controls.Add(this.autocheckOffBox);
            this.checkGroup.Enabled = false;
            this.checkGroup.Location = new System.Drawing.Point(13, 164);
            this.checkGroup.Name = "checkGroup";
            this.checkGroup.Size = new System.Drawing.Size(267, 68);
            this.checkGroup.TabIndex = 2;
            this.checkGroup.TabStop = false;
            this.checkGroup.Text = "No, at startup please";
            // 
            // autocheckAskBox
            // 
            this.autocheckAskBox.AutoSize = true;
            this.autocheckAskBox.Enabled = false;
            this.autocheckAskBox.Location = new System.Drawing.Point(7, 44);
            this.autocheckAskBox.Name = "autocheckAskBox";
            this.autocheckAskBox.Size = new System.Drawing.Size(111, 17);
            this.autocheckAskBox.TabIndex = 1;
            this.autocheckAskBox.TabStop = true;
            this.autocheckAskBox.Text = "Ask me every time";
            this.autocheckAskBox.UseVisualStyleBackColor = true;
            this.autocheckAskBox.CheckedChanged += new System.EventHandler(this.autocheckAskBox_CheckedChanged);
            // 
            // autocheckOffBox
            // 
            this.autocheckOffBox.AutoSize = true;
            this.autocheckOffBox.Enabled = false;
            this.autocheckOffBox.Location = new System.Drawing.Point(7, 20);
            this.autocheckOffBox.Name = "autocheckOffBox";
            this.autocheckOffBox.Size = new System.Drawing.Size(154, 17);
            this.autocheckOffBox.TabIndex = 0;
            this.autocheckOffBox.TabStop = true;
            this.autocheckOffBox.Text = "Do not automatically check";
            this.autocheckOffBox.UseVisualStyleBackColor = true;
            // 
            // uploadGroup
            // 
            this.uploadGroup.Controls.Add(this.uploadEveryTimeBox);
            this.uploadGroup.Controls.Add(this.uploadOffBox);
            this.uploadGroup.Enabled = false;
            this.uploadGroup.Location = new System.Drawing.Point(13, 239);
            this.uploadGroup.Name = "uploadGroup";
            this.uploadGroup.Size = new System.Drawing.Size(267, 75);
            this.uploadGroup.TabIndex = 3;
            this.uploadGroup.TabStop = false;
            this.uploadGroup.Text = "Regarding examples, notes and cross references";
            // 
            // uploadEveryTimeBox
            // 
            this.uploadEveryTimeBox.AutoSize = true;
            this.uploadEveryTimeBox.Enabled = false;
            this.uploadEveryTimeBox.Location = new System.Drawing.Point(7, 44);
            this.uploadEveryTimeBox.Name = "uploadEveryTimeBox";
            this.uploadEveryTimeBox.Size = new System.Drawing.Size(242, 17);
            this.uploadEveryTimeBox.TabIndex = 1;
            this.uploadEveryTimeBox.TabStop = true;
            this.uploadEveryTimeBox.Text = "Upload whenever you check for new versions";
            this.uploadEveryTimeBox.UseVisualStyleBackColor = true;
            // 
            // uploadOffBox
            // 
            this.uploadOffBox.AutoSize = true;
            this.uploadOffBox.Enabled = false;
            this.uploadOffBox.Location = new System.Drawing.Point(7, 20);
            this.uploadOffBox.Name = "uploadOffBox";
            this.uploadOffBox.Size = new System.Drawing.Size(89, 17);
            this.uploadOffBox.TabIndex = 0;
            this.uploadOffBox.TabStop = true;
            this.uploadOffBox.Text = "Never upload";
            this.uploadOffBox.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(109, 320);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // checkOnceButton
            // 
            this.checkOnceButton.Location = new System.Drawing.Point(190, 320);
            this.checkOnceButton.Name = "checkOnceButton";
            this.checkOnceButton.Size = new System.Drawing.Size(90, 23);
            this.checkOnceButton.TabIndex = 5;
            this.checkOnceButton.Text = "Check this time";
            this.checkOnceButton.UseVisualStyleBackColor = true;
            this.checkOnceButton.Visible = false;
            this.checkOnceButton.Click += new System.EventHandler(this.checkOnceButton_Click);
            // 
            // skipOnceButton
            // 
            this.skipOnceButton.Location = new System.Drawing.Point(13, 320);
            this.skipOnceButton.Name = "skipOnceButton";
            this.skipOnceButton.Size = new System.Drawing.Size(90, 23);
            this.skipOnceButton.TabIndex = 6;
            this.skipOnceButton.Text = "Skip this time";
            this.skipOnceButton.UseVisualStyleBackColor = true;
            this.skipOnceButton.Visible = false;
            this.skipOnceButton.Click += new System.EventHandler(this.skipOnceButton_Click);
            // 
            // NetPreferencesForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 353);
            this.Controls.Add(this.skipOnceButton);
            this.Controls.Add(this.checkOnceButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.uploadGroup);
            this.Controls.Add(this.checkGroup);
            this.Controls.Add(this.agreeBox);
            this.Controls.Add(this.textBox1);
            this.Name = "NetPreferencesForm";
            this.Text = "Update Preferences";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NetPreferencesForm_FormClosing);
            this.checkGroup.ResumeLayout(false);
            this.checkGroup.PerformLayout();
            this.uploadGroup.ResumeLayout(false);
            this.uploadGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public NetPreferencesForm()
        {
            InitializeComponent();
            // The designer leaves the box unchecked, so this fires agreeBox_CheckedChanged and the
            // dialog opens with both groups disabled and all radios cleared.
            agreeBox.Checked = true;
        }

        private void agreeBox_CheckedChanged(object sender, EventArgs e)
        {
            if (agreeBox.Checked == true)
            {
                EnableDisable(false);
            }
            else
                EnableDisable(true);
        }

        private void EnableDisable(bool enable)
        {
            this.uploadGroup.Enabled = enable;
            this.checkGroup.Enabled = enable;
            this.autocheckAskBox.Enabled = enable;
            this.autocheckOffBox.Enabled = enable;
            this.uploadGroup.Enabled = enable;
            this.uploadOffBox.Enabled = enable;
            this.uploadEveryTimeBox.Enabled = enable;
            if (enable)
            {
                // Preselecting ask fires autocheckAskBox_CheckedChanged, which hides OK until the
                // user picks the off option.
                autocheckAskBox.Checked = true;
                uploadEveryTimeBox.Checked = true;
                autocheckOffBox.Checked = false;
                uploadOffBox.Checked = false;
            }
            else
            {
                // Clearing autocheckAskBox fires its handler, so re-checking agree restores OK and
                // hides the one-time buttons.
                autocheckAskBox.Checked = false;
                uploadEveryTimeBox.Checked = false;
                autocheckOffBox.Checked = false;
                uploadOffBox.Checked = false;

            }
        }
        private void okButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void NetPreferencesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (agreeBox.Checked)
            {
                canCheckThisTime = true;
            }
            int autoCheckSetting;
            int uploadSetting;
            // Example: with agree unchecked, the off option and Never upload give -1 and 0, while
            // agree checked always gives 1 and 1.
            if (agreeBox.Checked == true)
            {
                autoCheckSetting = 1;
                uploadSetting = 1;
            }
            else
            {
                if (autocheckAskBox.Checked == true)
                {
                    autoCheckSetting = 0;
                }
                else
                {
                    autoCheckSetting = -1;
                }
                if (uploadEveryTimeBox.Checked == true)
                {
                    uploadSetting = 1;
                }
                else
                    uploadSetting = 0;
            }
            UserPreferences.SetNetworkPreferences(autoCheckSetting, uploadSetting);
        }

        private void checkOnceButton_Click(object sender, EventArgs e)
        {
            // Set before Close because FormClosing runs inside Close and the caller reads this
            // flag afterwards.
            this.canCheckThisTime = true;
            this.Close();
        }

        private void skipOnceButton_Click(object sender, EventArgs e)
        {
            this.canCheckThisTime = false;
            this.Close();
        }

        private void autocheckAskBox_CheckedChanged(object sender, EventArgs e)
        {
            if (autocheckAskBox.Checked)
            {
                okButton.Visible = false;
                checkOnceButton.Visible = true;
                skipOnceButton.Visible = true;
            }
            else
            {
                checkOnceButton.Visible = false;
                skipOnceButton.Visible = false;
                okButton.Visible = true;

            }
        }
    }
}
