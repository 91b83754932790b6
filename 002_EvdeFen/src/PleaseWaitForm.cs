/*
 * A small centered window that shows a bold message while the caller does blocking work. Show
 * builds the window, sets the label text, displays it without blocking and returns the form for
 * the caller to close.
 */
namespace EvdeFen
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class PleaseWaitForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label MessageLabel;

        public PleaseWaitForm()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        public static Form Show(string message)
        {
            PleaseWaitForm f = new PleaseWaitForm();
            f.MessageLabel.Text = message;
            f.Show();
            // DoEvents pumps pending messages once, so the window paints before the caller's work
            // ties up the UI thread.
            Application.DoEvents();
            return f;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.MessageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // MessageLabel
            // 
            this.MessageLabel.AutoSize = true;
            this.MessageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MessageLabel.Location = new System.Drawing.Point(27, 40);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(105, 17);
            this.MessageLabel.TabIndex = 0;
            this.MessageLabel.Text = "Please wait...";
            // 
            // PleaseWaitForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(472, 98);
            this.Controls.Add(this.MessageLabel);
            this.Name = "PleaseWaitForm";
            this.Text = "Note";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
