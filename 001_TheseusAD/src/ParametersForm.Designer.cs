namespace TheseusAD
{
    partial class ParametersForm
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.OkButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.CalibrateToCurrentWebButton = new System.Windows.Forms.Button();
            this.SetDefaultValuesButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // OkButton
            // 
            this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.OkButton.Location = new System.Drawing.Point(50, 379);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 2;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // CancelButton
            // 
            this.CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.CancelButton.Location = new System.Drawing.Point(152, 378);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(75, 23);
            this.CancelButton.TabIndex = 3;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // CalibrateToCurrentWebButton
            // 
            this.CalibrateToCurrentWebButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.CalibrateToCurrentWebButton.Location = new System.Drawing.Point(255, 379);
            this.CalibrateToCurrentWebButton.Name = "CalibrateToCurrentWebButton";
            this.CalibrateToCurrentWebButton.Size = new System.Drawing.Size(192, 23);
            this.CalibrateToCurrentWebButton.TabIndex = 4;
            this.CalibrateToCurrentWebButton.Text = "Calibrate Spider Size to Current Web";
            this.CalibrateToCurrentWebButton.UseVisualStyleBackColor = true;
            this.CalibrateToCurrentWebButton.Click += new System.EventHandler(this.CalibrateToCurrentWebButton_Click);
            // 
            // SetDefaultValuesButton
            // 
            this.SetDefaultValuesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.SetDefaultValuesButton.Location = new System.Drawing.Point(453, 378);
            this.SetDefaultValuesButton.Name = "SetDefaultValuesButton";
            this.SetDefaultValuesButton.Size = new System.Drawing.Size(114, 23);
            this.SetDefaultValuesButton.TabIndex = 5;
            this.SetDefaultValuesButton.Text = "Set Default Values";
            this.SetDefaultValuesButton.UseVisualStyleBackColor = true;
            this.SetDefaultValuesButton.Click += new System.EventHandler(this.SetDefaultValuesButton_Click);
            // 
            // ParametersForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(922, 414);
            this.Controls.Add(this.SetDefaultValuesButton);
            this.Controls.Add(this.CalibrateToCurrentWebButton);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.OkButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParametersForm";
            this.Text = "Spider Parameters";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button CancelButton;
        private System.Windows.Forms.Button CalibrateToCurrentWebButton;
        private System.Windows.Forms.Button SetDefaultValuesButton;
    }
}
