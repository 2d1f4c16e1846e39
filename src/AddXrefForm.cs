/*
 * Lets the user link one sense to a sense of another entry. Find looks up entries whose writing or
 * reading matches the box and lists each of their senses by its glosses. OK adds a cross reference
 * from the form's sense to the selected one. The list is rebuilt on every Find, and Enter triggers
 * Find because findButton is the AcceptButton.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace JapaneseTool
{
    /// <summary>
    /// Adds a cross reference from one sense to a sense of another entry, which the user finds by
    /// its writing or reading.
    /// </summary>
    public class AddXrefForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox wordBox;
        private System.Windows.Forms.Button findButton;
        private System.Windows.Forms.ListBox senseList;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;

        private JDictionary dict;
        /// <summary>
        /// The sense the cross reference starts from; the selected list item gives the target.
        /// </summary>
        private int sense_id;

        /// <summary>
        /// A list item: one sense, shown by its glosses.
        /// </summary>
        private class SenseItem
        {
            public int sense_id;
            /// <summary>
            /// Starts empty so the first gloss gets no leading separator.
            /// </summary>
            public string glosses = "";
            /// <summary>
            /// The ListBox shows an item through ToString, so each row reads as the sense's joined
            /// glosses.
            /// </summary>
            public override string ToString()
            {
                return glosses;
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
            this.wordBox = new System.Windows.Forms.TextBox();
            this.findButton = new System.Windows.Forms.Button();
            this.senseList = new System.Windows.Forms.ListBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // wordBox
            // 
            this.wordBox.Location = new System.Drawing.Point(13, 13);
            this.wordBox.Name = "wordBox";
            this.wordBox.Size = new System.Drawing.Size(186, 20);
            this.wordBox.TabIndex = 0;
            // 
            // findButton
            // 
            this.findButton.Location = new System.Drawing.Point(205, 11);
            this.findButton.Name = "findButton";
            this.findButton.Size = new System.Drawing.Size(75, 23);
            this.findButton.TabIndex = 1;
            this.findButton.Text = "Find";
            this.findButton.UseVisualStyleBackColor = true;
            this.findButton.Click += new System.EventHandler(this.findButton_Click);
            // 
            // senseList
            // 
            this.senseList.Location = new System.Drawing.Point(13, 40);
            this.senseList.Name = "senseList";
            this.senseList.Size = new System.Drawing.Size(267, 108);
            this.senseList.TabIndex = 2;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(124, 155);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(205, 155);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // AddXrefForm
            // 
            this.AcceptButton = this.findButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 190);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.senseList);
            this.Controls.Add(this.findButton);
            this.Controls.Add(this.wordBox);
            this.Name = "AddXrefForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public AddXrefForm(JDictionary dict, int sense_id)
        {
            InitializeComponent();
            this.dict = dict;
            this.sense_id = sense_id;
            this.Text = "Add cross reference to sense " + sense_id;
        }

        private void findButton_Click(object sender, EventArgs e)
        {
            senseList.Items.Clear();
            if (wordBox.Text.Length == 0)
                return;
            // Only the keys are used, as the matching entry ids, and a key never repeats.
            Dictionary<int, int> entry_ids = new Dictionary<int, int>();
            dict.LookupEntryIDsByKanjiOrReading(entry_ids, wordBox.Text);
            // Senses of all entries are gathered first, and their glosses are read in a second
            // pass below.
            List<SenseItem> items = new List<SenseItem>();
            foreach (int entry_id in entry_ids.Keys)
            {
                dict.WithSensesOf(entry_id, null, delegate(int id)
                {
                    SenseItem item = new SenseItem();
                    item.sense_id = id;
                    items.Add(item);
                });
            }
            foreach (SenseItem item in items)
            {
                dict.WithGlossesOfSense(item.sense_id, null, delegate(int gloss_id, string gloss, bool isSingleWordGloss)
                {
                    // Joins glosses with "; ". For example, "eat" then "drink" gives "eat; drink".
                    item.glosses += (item.glosses.Length > 0 ? "; " : "") + gloss;
                });
                senseList.Items.Add(item);
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            SenseItem chosen = senseList.SelectedItem as SenseItem;
            // With nothing selected, OK just closes without adding anything.
            if (chosen != null)
            {
                dict.AddCrossReference(sense_id, chosen.sense_id, UserPreferences.ShouldUploadWhenChecking());
            }
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
