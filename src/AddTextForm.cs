/*
 * Collects one piece of text in a dialog and writes it to a dictionary. The constructor used
 * decides where the text goes. The JDictionary constructor stores a sense id and a TextType. The
 * CDictionary constructors store either a word id or a writing. The OK handler reads those fields
 * back to pick the dictionary call, then closes the form.
 */
using System;
using System.Windows.Forms;

namespace JapaneseTool
{
    /// <summary>
    /// Takes a text from the user and adds it: a note or an example to a sense of the Japanese
    /// dictionary, a meaning to a Chinese word, or the pronunciation of a new Chinese word.
    /// </summary>
    public class AddTextForm : Form
    {
        /// <summary>
        /// Picks between AddExample and AddNote; it is read only when the form was built with a
        /// JDictionary.
        /// </summary>
        public enum TextType { NOTE, EXAMPLE }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;

        /// <summary>
        /// Each constructor sets just one of dict and cdict. okButton_Click tests dict first, then
        /// writing, to tell the three modes apart.
        /// </summary>
        private JDictionary dict;
        private CDictionary cdict;
        /// <summary>
        /// Holds the sense id in the JDictionary mode and the word id in the word-meaning mode; it
        /// is unused when writing is set.
        /// </summary>
        private int id;
        private TextType type;
        private string writing;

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
            this.textBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox
            // 
            this.textBox.Location = new System.Drawing.Point(13, 13);
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox.Size = new System.Drawing.Size(267, 100);
            this.textBox.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(124, 120);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(205, 120);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // AddTextForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(292, 155);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.textBox);
            this.Name = "AddTextForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public AddTextForm(JDictionary dict, int sense_id, TextType type)
        {
            InitializeComponent();
            this.dict = dict;
            this.id = sense_id;
            this.type = type;
            this.Text = (type == TextType.EXAMPLE ? "Add example to sense " : "Add note to sense ") + sense_id;
        }

        public AddTextForm(CDictionary cdict, int word_id)
        {
            InitializeComponent();
            this.cdict = cdict;
            this.id = word_id;
            this.Text = "Add meaning to word " + word_id;
        }

        public AddTextForm(CDictionary cdict, string writing)
        {
            InitializeComponent();
            this.cdict = cdict;
            this.writing = writing;
            this.Text = "Add " + writing + " to dictionary: pronunciation";
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string text = textBox.Text;
            // An empty box adds nothing. Otherwise the text is passed as typed, without trimming,
            // so a box of spaces alone is still added.
            if (text.Length > 0)
            {
                bool sync = UserPreferences.ShouldUploadWhenChecking();
                if (dict != null && type == TextType.EXAMPLE)
                    dict.AddExample(id, text, sync);
                else if (dict != null)
                    dict.AddNote(id, text, sync);
                else if (writing != null)
                    cdict.AddPronunciation(writing, text, sync);
                else
                    cdict.AddDefinition(id, text, sync);
            }
            // Runs on every path, so OK with an empty box acts like Cancel.
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
