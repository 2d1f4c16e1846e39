/*
 * Edits the part-of-speech lists of one entry's senses. The constructor labels the form with the
 * entry's writings and readings. For each sense it adds a gloss label and a multiline box with one
 * part of speech per line, and records the box in posBoxes under the sense id. Save reads every
 * box back, turns its non-blank lines into SensePartOfSpeech records, and passes each list through
 * reconcile to Commit. Cancel closes without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace JapaneseTool
{
    /// <summary>
    /// Edits the parts of speech of each sense of an entry. Only the difference from what is
    /// stored is saved, with its change-log records.
    /// </summary>
    public class EntryEditForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label entryLabel;
        private System.Windows.Forms.Panel sensePanel;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button cancelButton;

        private JDictionary dict;
        /// <summary>
        /// Maps each sense id to its part-of-speech box. The constructor fills it and Save walks
        /// it.
        /// </summary>
        private Dictionary<int, TextBox> posBoxes = new Dictionary<int, TextBox>();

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
            this.entryLabel = new System.Windows.Forms.Label();
            this.sensePanel = new System.Windows.Forms.Panel();
            this.saveButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // entryLabel
            // 
            this.entryLabel.Location = new System.Drawing.Point(13, 13);
            this.entryLabel.Name = "entryLabel";
            this.entryLabel.Size = new System.Drawing.Size(367, 20);
            this.entryLabel.TabIndex = 0;
            // 
            // sensePanel
            // 
            this.sensePanel.AutoScroll = true;
            this.sensePanel.Location = new System.Drawing.Point(13, 40);
            this.sensePanel.Name = "sensePanel";
            this.sensePanel.Size = new System.Drawing.Size(367, 280);
            this.sensePanel.TabIndex = 1;
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(224, 327);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 2;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(305, 327);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // EntryEditForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 362);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.sensePanel);
            this.Controls.Add(this.entryLabel);
            this.Name = "EntryEditForm";
            this.Text = "Edit Entry";
            this.ResumeLayout(false);
        }

        public EntryEditForm(JDictionary dict, int entry_id)
        {
            InitializeComponent();
            this.dict = dict;
            this.Text = "Edit Entry " + entry_id;

            // Writings come first, then readings, each followed by a space. For example, writing
            // 食べる and reading たべる give "食べる たべる ".
            string forms = "";
            dict.WithWritingsOf(entry_id, null, delegate(string writing, int writing_id) { forms += writing + " "; });
            dict.WithReadingsOf(entry_id, null, delegate(string reading, int reading_id) { forms += reading + " "; });
            entryLabel.Text = forms;

            List<int> senses = new List<int>();
            dict.WithSensesOf(entry_id, null, delegate(int sense_id) { senses.Add(sense_id); });
            // Rows are placed by hand inside the scrolling panel: the label at y, the 60-pixel box
            // at y+22, and 90 pixels per sense. The third sense therefore starts at y=180.
            int y = 0;
            foreach (int sense_id in senses)
            {
                Label glossLabel = new Label();
                glossLabel.Location = new System.Drawing.Point(0, y);
                glossLabel.Size = new System.Drawing.Size(340, 20);
                // Every gloss is followed by "; ", including the last.
                dict.WithGlossesOfSense(sense_id, null, delegate(int gloss_id, string gloss, bool isSingleWordGloss) { glossLabel.Text += gloss + "; "; });
                TextBox posBox = new TextBox();
                posBox.Name = "posBox" + sense_id;
                posBox.Multiline = true;
                posBox.Location = new System.Drawing.Point(0, y + 22);
                posBox.Size = new System.Drawing.Size(340, 60);
                List<string> posses = new List<string>();
                // Reads the parts of speech stored for this sense id; they become the box's
                // starting lines, one per line.
                dict.withByID<JDictionary.SensePartOfSpeech>(sense_id, delegate(JDictionary.SensePartOfSpeech pos) { posses.Add(pos.pos); });
                posBox.Lines = posses.ToArray();
                sensePanel.Controls.Add(glossLabel);
                sensePanel.Controls.Add(posBox);
                // Dictionary.Add throws if WithSensesOf gave the same sense id twice.
                posBoxes.Add(sense_id, posBox);
                y += 90;
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            foreach (KeyValuePair<int, TextBox> sense in posBoxes)
            {
                List<JDictionary.SensePartOfSpeech> list = new List<JDictionary.SensePartOfSpeech>();
                foreach (string line in sense.Value.Lines)
                {
                    // Blank lines are dropped and the rest are trimmed, so "  noun " is stored as
                    // "noun".
                    if (line.Trim().Length == 0)
                        continue;
                    JDictionary.SensePartOfSpeech pos = new JDictionary.SensePartOfSpeech();
                    pos.id = sense.Key;
                    pos.pos = line.Trim();
                    // A repeated line is skipped only when SensePartOfSpeech's equality treats the
                    // two records as equal.
                    if (!list.Contains(pos))
                        list.Add(pos);
                }
                // Each sense is reconciled and committed on its own, one after another, before the
                // form closes. An emptied box passes an empty list.
                dict.Commit(dict.reconcile<JDictionary.SensePartOfSpeech>(sense.Key, list));
            }
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
