/*
 * Builds an editing dialog for facts with status "p". The caller sets Facts and calls
 * AddParameters, which adds one row per parameter with a name label, a bounded NumericUpDown and a
 * comment label, then sizes the form. Edits stay in the boxes until OK copies them into
 * RuleSystem.StartupFacts and calls AdjustDynamicFacts; closing with pending edits asks first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TheseusAD
{
    public partial class ParametersForm : Form
    {
        private List<Label> NameLabels;
        private List<Label> CommentLabels;
        private Dictionary<string, NumericUpDown> ValueTextBoxes;
        private Font MainFont = new Font("Microsoft Sans Serif", 12, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        private Font CommentsFont = new Font("Microsoft Sans Serif", 10, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

        /// <summary>
        /// Row n sits at y0 + n * yStep, e.g. the third row (n = 2) at 20 + 80 = 100; lineNo counts
        /// the rows added.
        /// </summary>
        private int yStep = 40;
        private int y0 = 20;
        private int lineNo = 0;

        public Dictionary<string, Fact> Facts;

        /// <summary>
        /// Set by any box change and cleared only by OK; it decides whether closing asks to
        /// discard.
        /// </summary>
        private bool ValuesEditedAndUnsaved;

        public ParametersForm()
        {
            InitializeComponent();

            StartPosition = FormStartPosition.CenterScreen;

            Resize += new EventHandler(ParametersForm_Resize);
            FormClosing += new FormClosingEventHandler(ParametersForm_FormClosing);
        }

        private void ParametersForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Answering No cancels the close and keeps the edits; Yes, or no pending edits, closes
            // without writing anything.
            if ((ValuesEditedAndUnsaved == true) &&
                (MessageBox.Show("One or more parameters have been changed. Discard changes?",
                                 "Alert",
                                 MessageBoxButtons.YesNo) == DialogResult.No))
                e.Cancel = true;
        }

        private void ParametersForm_Resize(object sender, EventArgs e)
        {
        }

        public void AddParameters()
        {
            NameLabels = new List<Label>();
            ValueTextBoxes = new Dictionary<string, NumericUpDown>();
            CommentLabels = new List<Label>();
            foreach (var kvp in Facts)
            {
                var f = kvp.Value;
                if (f.Status == "p")
                {       // only parameters please!
                    AddParameterLine(f);
                }
            }
            foreach (var lbl in NameLabels)
            {
                this.Controls.Add(lbl);
            }
            foreach (var txt in ValueTextBoxes.Values)
            {
                this.Controls.Add(txt);
            }
            foreach (var lbl in CommentLabels)
            {
                this.Controls.Add(lbl);
            }
            // Leaves 90 pixels below the last row; five rows give 20 + 200 + 90 = 310.
            Size = new Size(Size.Width, y0 + lineNo * yStep + 90);
        }

        public void AddParameterLine(Fact f)
        {
            int x0 = 50;
            int widthName = 200;

            // Label for Parameter name
            Label lbl = new Label();
            lbl.Font = MainFont;
            lbl.Location = new Point(x0, y0 + lineNo * yStep);
            lbl.Size = new Size(widthName, 26);
            lbl.Text = f.Name;
            NameLabels.Add(lbl);

            // NumericUpDown for parameter value
            NumericUpDown t = new NumericUpDown();
            t.Font = MainFont;
            t.Location = new Point(lbl.Location.X + widthName, lbl.Location.Y - 3);
            t.Size = new Size(70, 26);
            t.TextAlign = HorizontalAlignment.Right;
            // Minimum and Maximum are set before Value because NumericUpDown rejects values
            // outside its range, so dValue must lie within dMin and dMax.
            t.Minimum = (decimal)f.dMin;
            t.Maximum = (decimal)f.dMax;
            t.DecimalPlaces = 2;
            double val = f.dMax - f.dMin;
            // Step size scales with the range: 100 steps by 1, 20 by 0.5, 5 by 0.1, 0.5 by 0.01,
            // and 0.1 or less by 0.001.
            t.Increment = (val > 50) ? 1 : (val > 10) ? 0.5m : (val > 1) ? 0.1m : (val > 0.1) ? 0.01m : 0.001m;
            t.Value = (decimal)f.dValue;
            // Subscribing after the first Value assignment keeps the initial fill from counting as
            // an edit.
            t.ValueChanged += new EventHandler(t_ValueChanged);

            ValueTextBoxes[f.Name] = t;

            // Label for comment
            Label cmt = new Label();
            cmt.Font = CommentsFont;
            cmt.Location = new Point(lbl.Location.X + widthName + 100, lbl.Location.Y - 10);
            cmt.Size = new Size(550, 40);
            cmt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            cmt.Text = f.Comment;
            CommentLabels.Add(cmt);

            lineNo++;
        }

        private void t_ValueChanged(object sender, EventArgs e)
        {
            ValuesEditedAndUnsaved = true;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            foreach (KeyValuePair<string, NumericUpDown> kvp in ValueTextBoxes)
            {
                // Writes into RuleSystem.StartupFacts by fact name, not into Facts; the decimal
                // becomes a string again so SetValue reparses dValue.
                RuleSystem.StartupFacts[kvp.Key].SetValue(kvp.Value.Value.ToString());
            }
            RuleSystem.AdjustDynamicFacts();

            // Cleared before Close so the closing handler does not ask about discarding.
            ValuesEditedAndUnsaved = false;
            Close();
        }

        private void CalibrateToCurrentWebButton_Click(object sender, EventArgs e)
        {
            // For an aux spiral spacing of 40 the loop size is 70, giving leg lengths of
            // round(29.4) = 29 and a prosoma distance of round(11.2) = 11; each value must fit its
            // box's range.
            double loopSize = TheseusAD.App.World.Web.GetMaxAuxSpiralSpacing()*1.75;       // distance between spiral loops * 1.75 = loop size
            double maxDist;

            // legLengthRight
            maxDist = Math.Round(loopSize * 0.42);            // Assuming legLenght is about 42% of spiral loop length.
            // Only the boxes change here; OK writes them to the facts. Changing ValueTextBoxes
            // also sets the unsaved flag, so closing without OK still prompts.
            ValueTextBoxes["legLengthRight"].Value = (decimal)maxDist;

            // legLengthLeft
            maxDist = Math.Round(loopSize * 0.42);            // Assuming legLenght is about 42% of spiral loop length.
            ValueTextBoxes["legLengthLeft"].Value = (decimal)maxDist;

            // legsProsomaDistance
            maxDist = Math.Round(loopSize * 0.16);        // Assuming legsProsomaDistance is about 16% of spiral loop length.
            ValueTextBoxes["legsProsomaDistance"].Value = (decimal)maxDist;
        }

        private void SetDefaultValuesButton_Click(object sender, EventArgs e)
        {
            RuleSystem.InitStartupFacts();
            Facts = RuleSystem.StartupFacts;

            foreach (var kvp in Facts)
            {
                var f = kvp.Value;
                if (f.Status == "p")
                {       // only parameters please!
                    // Every parameter needs a box from AddParameters, or the lookup by name
                    // throws; the new values stay unsaved edits until OK.
                    ValueTextBoxes[f.Name].Value = (decimal)f.dValue;
                }
            }
        }
    }
}
