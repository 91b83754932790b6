/*
 * Drives the TheseusAD main window as a user would, through its menu items, dialogs, keys and
 * mouse events. It checks the resulting web, spider, status, the step counter in the title, the
 * log box and the painted pixels. Most tests open a window and close it at the end. The desktop
 * file carries settings between runs: quitting writes it and a new window reads it.
 * RuleSystem.StartupFacts is static, so parameter values set in one test stay for later ones
 * unless reset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TheseusAD;
using Xunit;
using static Tests.Ui;

namespace Tests
{
    public class TheseusADJobTests
    {
        [Fact]
        public void T01_StartOpensMainWindowWithDefaultWeb()
        {
            // Without a desktop file the program starts with default settings, so the default web
            // opens.
            if (File.Exists(DesktopFile)) File.Delete(DesktopFile);
            string seen = null;
            EventHandler idle = null;
            // The idle handler runs once the window's message loop is waiting. It unsubscribes
            // first so it fires only once, records the state, and closes the window so that the
            // entry point can return.
            idle = (s, e) =>
            {
                Application.Idle -= idle;
                var app = TheseusAD.TheseusAD.App;
                seen = app.Visible + " " + app.World.Web.Name + " " + app.World.Web.RegistDateTime.ToString("yyyy-MM-dd") + " "
                     + app.World.Web.Radii.Count + " " + app.World.Web.AuxSpiral.Nodes.Count + " " + app.RTB.Visible;
                app.Close();
            };
            Application.Idle += idle;
            // Invoke blocks inside the program's own entry point until the idle handler closes the
            // window.
            typeof(TheseusAD.TheseusAD).Assembly.EntryPoint.Invoke(null, null);
            // One combined string puts all six values in a single failure message: visible, web
            // name, registration date, 16 radii, 45 AuxSpiral nodes and the log box shown.
            Assert.Equal("True S347_1104 2019-11-04 16 45 True", seen);
        }

        [Fact]
        public void T02_FileOpenLoadsTheChosenWeb()
        {
            var app = NewApp();
            string other = Path.Combine(Path.GetTempPath(), "other_web.txt");
            // The copy differs from the default web only in its Name line, so a successful load
            // shows up as the new name.
            File.WriteAllText(other, File.ReadAllText(WebFile).Replace("Name: S347_1104", "Name: OtherWeb"));
            // The handler is set before the click, because the click returns only after the open
            // dialog closes. It types the path into the dialog's editable combo box and presses
            // Open.
            WhenDialogOpens(f =>
            {
                Find<ComboBox>(f, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = other;
                Find<Button>(f, b => b.Text.Contains("Open")).PerformClick();
                return true;
            });
            Click(app, "OpenMenuItem");
            Assert.Equal(other, app.WebFilename);
            Assert.Equal("OtherWeb", app.World.Web.Name);
            app.Close();
        }
    
        [Fact]
        public void T03_QuitSavesDesktopAndNextStartRestoresIt()
        {
            var app = NewApp();
            string other = Path.Combine(Path.GetTempPath(), "other_web.txt");
            File.WriteAllText(other, File.ReadAllText(WebFile).Replace("Name: S347_1104", "Name: OtherWeb"));
            // Setting WebFilename directly skips the dialog, and Quit must then record this file
            // in the desktop file.
            app.WebFilename = other;
            Click(app, "ShowGridMenuItem");
            Click(app, "QuitMenuItem");
            Assert.False(app.Visible);
            string saved = File.ReadAllText(DesktopFile);
            Assert.Contains("ViewGrid = True", saved);
            // The written step count is 3000. Changing it to 25 lets the new window show that it
            // reads the count back.
            File.WriteAllText(DesktopFile, saved.Replace("NSimulationSteps = 3000", "NSimulationSteps = 25"));

            // The new window is never shown; its constructor already applies the desktop file, and
            // Dispose releases it.
            var next = new TheseusAD.TheseusAD();
            Assert.Equal("OtherWeb", next.World.Web.Name);
            Assert.True(Get<ToolStripMenuItem>(next, "ShowGridMenuItem").Checked);
            Assert.False(Get<ToolStripMenuItem>(next, "ShowNodesMenuItem").Checked);
            Assert.Equal(25, Get<int>(next, "NSimulationSteps"));
            next.Dispose();
        }

        [Fact]
        public void T04_EditParametersOkCalibrateAndDefaults()
        {
            var app = NewApp();
            Click(app, "EditParametersMenuItem");
            var form = Get<ParametersForm>(app, "ParametersForm");
            var boxes = Get<Dictionary<string, NumericUpDown>>(form, "ValueTextBoxes");
            // The form holds one box per startup fact with status "p", keyed by name and in the
            // same order.
            Assert.Equal(RuleSystem.StartupFacts.Values.Where(f => f.Status == "p").Select(f => f.Name), boxes.Keys);
            boxes["legLengthLeft"].Value = 150;
            boxes["legOriPostLengthRatio"].Value = 0.5m;
            Click(form, "OkButton");
            Assert.False(form.Visible);
            Click(app, "InitSpiderMenuItem");
            // The orientation stretch is the leg length times the ratio: 150 × 0.5 = 75.
            Assert.Equal(150, app.World.Spider.LeftFrontLeg.Length);
            Assert.Equal(75, app.World.Spider.LeftFrontLeg.OrientStretchLength);
            // 150 + 120 + 46 matches the new left leg plus the default right leg (120) and prosoma
            // distance (46). The defaults check and the cancel test both show those two defaults.
            Assert.Equal(150 + 120 + 46, RuleSystem.StartupFacts["capPropDist"].dValue);

            Click(app, "EditParametersMenuItem");
            form = Get<ParametersForm>(app, "ParametersForm");
            boxes = Get<Dictionary<string, NumericUpDown>>(form, "ValueTextBoxes");
            Click(form, "CalibrateToCurrentWebButton");
            // Calibration derives a loop from the web, 1.75 times the largest AuxSpiral spacing.
            // The right leg is set to 0.42 of it and the prosoma distance to 0.16, each rounded to
            // a whole number.
            double loop = app.World.Web.GetMaxAuxSpiralSpacing() * 1.75;
            Assert.Equal((decimal)Math.Round(loop * 0.42), boxes["legLengthRight"].Value);
            Assert.Equal((decimal)Math.Round(loop * 0.16), boxes["legsProsomaDistance"].Value);
            // The defaults button resets the boxes and writes the defaults to StartupFacts even
            // before OK. Ending on defaults leaves the static facts as other tests expect them.
            Click(form, "SetDefaultValuesButton");
            Assert.Equal(120, boxes["legLengthLeft"].Value);
            Assert.Equal(120, RuleSystem.StartupFacts["legLengthRight"].dValue);
            Click(form, "OkButton");
            Assert.False(form.Visible);
            app.Close();
        }

        [Fact]
        public void T04_CancelAsksBeforeDiscardingChanges()
        {
            var app = NewApp();
            Click(app, "EditParametersMenuItem");
            var form = Get<ParametersForm>(app, "ParametersForm");
            // With nothing changed, Cancel closes the form at once without asking.
            Click(form, "CancelButton");
            Assert.False(form.Visible);

            Click(app, "EditParametersMenuItem");
            form = Get<ParametersForm>(app, "ParametersForm");
            Get<Dictionary<string, NumericUpDown>>(form, "ValueTextBoxes")["targetMeshSize"].Value = 30;
            Click(form, "CalibrateToCurrentWebButton");
            string asked = null;
            // After an edit and a calibration, Cancel asks in a dialog titled Alert, and answering
            // No keeps the form open.
            WhenDialogOpens(d => { asked = d.Text; Find<Button>(d, b => b.Text.Contains("No")).PerformClick(); return true; });
            Click(form, "CancelButton");
            Assert.Equal("Alert", asked);
            Assert.True(form.Visible);
            WhenDialogOpens(d => { Find<Button>(d, b => b.Text.Contains("Yes")).PerformClick(); return true; });
            Click(form, "CancelButton");
            Assert.False(form.Visible);
            // Answering Yes discards both the typed value and the calibration, so the facts keep
            // their defaults of 20 and 46.
            Assert.Equal(20, RuleSystem.StartupFacts["targetMeshSize"].dValue);
            Assert.Equal(46, RuleSystem.StartupFacts["legsProsomaDistance"].dValue);
            app.Close();
        }

        [Fact]
        public void T05_InitSpiderReloadsWebAndPlacesSpider()
        {
            var app = NewApp();
            // Fast forward on a fresh window grows the CapSpiral, so the reload by InitSpider
            // shows as the single node left.
            Click(app, "FastForwardMenuItem");
            Assert.True(app.World.Web.CapSpiral.Nodes.Count > 1);
            Click(app, "InitSpiderMenuItem");
            Assert.Single(app.World.Web.CapSpiral.Nodes);
            // After the reload, 44 of the 45 AuxSpiral nodes count as thread-connected.
            Assert.Equal(44, app.World.Web.AuxSpiral.Nodes.Count(n => n.ThreadConnected));
            Assert.NotEqual(new Point(0, 0), app.World.GetSpiderPos());
            Assert.EndsWith("Simulation Step : 000", app.Text);
            Assert.Equal("spiralTracking", Status(app));
            app.Close();
        }

        [Fact]
        public void T06_RunOneStepInitialisesFirstThenSteps()
        {
            var app = NewApp();
            // The first single step only initialises, leaving the title at step 000 with the
            // spider placed. The second takes step 001 and logs a firing.
            Click(app, "Run1StepMenuItem");
            Assert.NotEqual(new Point(0, 0), app.World.GetSpiderPos());
            Assert.EndsWith("Step : 000", app.Text);
            Click(app, "Run1StepMenuItem");
            Assert.EndsWith("Step : 001", app.Text);
            Assert.Contains("=== Firing! ===", app.RTB.Text);
            app.Close();
        }

        [Fact]
        public void T07_RunNStepsTakesTheCountFromDesktop()
        {
            // The desktop text given here sets the step count that RunNSteps uses. The two single
            // steps first initialise and take step 001.
            var app = NewApp("NSimulationSteps = 30");
            Click(app, "Run1StepMenuItem");
            Click(app, "Run1StepMenuItem");
            Click(app, "RunNStepsMenuItem");
            Assert.EndsWith("Step : 030", app.Text);
            Assert.True(app.World.Web.CapSpiral.Nodes.Count > 1);
            Assert.True(app.RTB.Visible);
            app.Close();
        }

        [Fact]
        public void T08_RunStopsOnEscape()
        {
            var app = NewApp();
            Click(app, "InitSpiderMenuItem");
            // Forms timers tick on the UI thread, so the Escape arrives only while the run keeps
            // processing window messages.
            var t = new Timer { Interval = 500 };
            t.Tick += (s, e) => { t.Stop(); Raise(app, "OnKeyDown", new KeyEventArgs(Keys.Escape)); };
            t.Start();
            // Should the form miss the key, this later Escape on the log box ends the run instead.
            var late = new Timer { Interval = 5000 };
            late.Tick += (s, e) => { late.Stop(); Raise(app.RTB, "OnKeyDown", new KeyEventArgs(Keys.Escape)); };
            late.Start();
            Click(app, "RunMenuItem");
            // The late timer is still enabled, which shows the run ended on the form's Escape
            // before the fallback fired. Stopping it keeps it from firing after the window closes.
            Assert.True(late.Enabled);
            late.Stop();
            // A stopped run leaves the spider active, unlike completion, and the title past step
            // 000.
            Assert.True(app.World.Spider.IsActive);
            Assert.DoesNotContain("Step : 000", app.Text);
            Assert.True(app.RTB.Visible);
            app.Close();
        }

        [Fact]
        public void T09_RunToCompletionFinishesTheWeb()
        {
            var app = NewApp();
            Click(app, "RunToCompletionMenuItem");
            // Completion sets the status to webFinished and deactivates the spider.
            Assert.Equal("webFinished", Status(app));
            Assert.False(app.World.Spider.IsActive);
            Assert.True(app.World.Web.CapSpiral.Nodes.Count > 100);
            app.Close();
        }

        [Fact]
        public void T10_T11_FastForwardAndBackward()
        {
            var app = NewApp();
            Click(app, "InitSpiderMenuItem");
            // Each fast-forward advances 20 steps.
            Click(app, "FastForwardMenuItem");
            Assert.EndsWith("Step : 020", app.Text);
            var at20 = app.World.Web.CapSpiral.Nodes.Select(n => n.Point).ToList();
            Click(app, "FastForwardMenuItem");
            Assert.EndsWith("Step : 040", app.Text);
            Assert.True(app.World.Web.CapSpiral.Nodes.Count > at20.Count);
            // Fast backward returns to step 20 with the CapSpiral points equal to those seen
            // there, in the same order.
            Click(app, "FastBackwardMenuItem");
            Assert.EndsWith("Step : 020", app.Text);
            Assert.Equal(at20, app.World.Web.CapSpiral.Nodes.Select(n => n.Point));
            app.Close();
        }

        [Fact]
        public void T12_MarkThreadsRecordsTheThreadsUsed()
        {
            var app = NewApp();
            Click(app, "InitSpiderMenuItem");
            Click(app, "FastForwardMenuItem");
            // Threads are recorded only while marking is on, so the fast-forward before it leaves
            // the list empty.
            Assert.Empty(app.World.Web.MarkedThreads);
            Click(app, "MarkThreadsMenuItem");
            Assert.True(Get<ToolStripMenuItem>(app, "MarkThreadsMenuItem").Checked);
            Click(app, "FastForwardMenuItem");
            Assert.NotEmpty(app.World.Web.MarkedThreads);
            app.Close();
        }

        [Fact]
        public void T13_ViewMenuChangesWhatIsDrawn()
        {
            var app = NewApp();
            foreach (string item in new[] { "ShowNodesMenuItem", "ShowRulerMenuItem", "ShowGridMenuItem", "ShowWebLegendMenuItem" })
            {
                Bitmap before = Snapshot(app);
                Click(app, item);
                // Every item starts off except the ruler, which starts on. So the first click
                // checks the other items and unchecks the ruler.
                Assert.NotEqual(Get<ToolStripMenuItem>(app, item).Checked, item == "ShowRulerMenuItem");
                // Each toggle must change the painted pixels, and toggling back must restore them
                // exactly.
                Assert.False(SamePixels(before, Snapshot(app)), item);
                Click(app, item);
                Assert.True(SamePixels(before, Snapshot(app)), item);
            }
            app.Close();
        }

        [Fact]
        public void T14_SelectNodesByMouseAndKeys()
        {
            var app = NewApp();
            Snapshot(app);
            var aux = app.World.Web.AuxSpiral.Nodes;
            // Clicking an AuxSpiral node marks it and fills the info messages: first the node's
            // own line, then a line starting CoNo and Radius.
            ClickWebPoint(app, aux[5].Point);
            Assert.Equal(aux[5].Point, app.World.Web.MarkP);
            var info = Get<List<string>>(app, "NodeInfoMessages");
            Assert.StartsWith("Main\tAuxSpiral [0][5] THREAD", info[0]);
            Assert.Contains(info, m => m.StartsWith("CoNo\tRadius"));

            // Keys go to the log box. Right and Left move the mark along the AuxSpiral, and C
            // selects the Radius cluster without moving the mark.
            Raise(app.RTB, "OnKeyDown", new KeyEventArgs(Keys.Right));
            Assert.Equal(aux[6].Point, app.World.Web.MarkP);
            Raise(app.RTB, "OnKeyDown", new KeyEventArgs(Keys.Left));
            Assert.Equal(aux[5].Point, app.World.Web.MarkP);
            Raise(app.RTB, "OnKeyDown", new KeyEventArgs(Keys.C));
            Assert.Equal("Radius", Get<Cluster>(app, "SelectedWebCluster").Name);
            Assert.Equal(aux[5].Point, app.World.Web.MarkP);

            // Clicking the marked node again clears the mark.
            ClickWebPoint(app, aux[5].Point);
            Assert.Null(app.World.Web.MarkP);
            app.Close();
        }

        [Fact]
        public void T15_PanByRightDragZoomByWheel()
        {
            var app = NewApp();
            // A right drag from (100, 100) to (130, 110) pans by (30, 10). Moving after the button
            // is released leaves the pan unchanged.
            Raise(app, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 100, 100, 0));
            Raise(app, "OnMouseMove", new MouseEventArgs(MouseButtons.Right, 0, 130, 110, 0));
            Raise(app, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 130, 110, 0));
            Raise(app, "OnMouseMove", new MouseEventArgs(MouseButtons.Right, 0, 200, 200, 0));
            Assert.Equal(new Point(30, 10), app.UserTranslate);
            // One wheel notch (delta 120) zooms from 1 to 1.2, and ten notches down are expected
            // to end at 0.1.
            Raise(app, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            Assert.Equal(1.2f, app.UserScale, 3);
            Raise(app, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -1200));
            Assert.Equal(0.1f, app.UserScale, 3);
            app.Close();
        }

        [Fact]
        public void T16_LogMarkupSetsColourAndWeight()
        {
            var app = NewApp();
            app.RTB.Clear();
            // Markup tags change the style of the text after them and do not appear in it. </Red>
            // turns the text red, and </bold> adds bold while the colour stays red.
            TheseusAD.TheseusAD.Log("plain</Red>red</bold>bold");
            Assert.Equal("plainredbold", app.RTB.Text);
            // The three words take offsets 0–4, 5–7 and 8–11.
            app.RTB.Select(5, 3);
            Assert.Equal(Color.Red.ToArgb(), app.RTB.SelectionColor.ToArgb());
            Assert.False(app.RTB.SelectionFont.Bold);
            app.RTB.Select(8, 4);
            Assert.Equal(Color.Red.ToArgb(), app.RTB.SelectionColor.ToArgb());
            Assert.True(app.RTB.SelectionFont.Bold);
            app.Close();
        }

        /// <summary>
        /// Encodes a non-negative number low digits first in base 64. A char below 64 ends the
        /// number; a char of 64 plus a digit means more digits follow. Worked: 500 = 52 + 7 × 64
        /// gives chars 116 and 7.
        /// </summary>
        static string Int(int v) => v < 64 ? ((char)v).ToString() : (char)(64 + v % 64) + Int(v / 64);
        /// <summary>
        /// Writes a string as one char holding its length, followed by the text.
        /// </summary>
        static string Str(string s) => (char)s.Length + s;
        /// <summary>
        /// Writes a point list as its point count followed by each coordinate; Pts() is an empty
        /// list.
        /// </summary>
        static string Pts(params int[] xy) => Int(xy.Length / 2) + string.Concat(xy.Select(Int));

        [Fact]
        public void T17_ConvertTvRecordingToTextWeb()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tv_convert") + "/";
            Directory.CreateDirectory(dir);
            // After the frame's four corners come a count of 2 radii with three points each. The
            // next list repeats the radius points (500, 300) and (500, 700), and the checks expect
            // the first AuxSpiral node linked to the radius node at (500, 300).
            string tv = Str("2") + Str("W1") + Str("none") + Str("a test recording") + Str("rec") + Str("tech")
                      + Str("4/11/19") + Str("9:05") + Int(500) + Int(500) + Int(1000) + Int(10) + Int(1000) + Int(10) + Int(0) + Int(0) + Str("cm")
                      + Pts(100, 100, 900, 100, 900, 900, 100, 900)
                      + Int(2) + Pts(500, 450, 500, 300, 500, 100) + Pts(500, 550, 500, 700, 500, 900)
                      + Pts(500, 300, 500, 700) + Pts() + Pts(500, 450, 500, 550);
            File.WriteAllText(dir + "W1.TV", tv);
            // Under a culture whose date separator is a dot, the file still holds slashes.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // The finally block restores the culture even if the conversion throws. The converter
            // writes W1.txt into the same folder as the recording.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { new WebFileConverter().ConvertFiles(dir, dir, new[] { "W1" }); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }

            var web = new Web();
            web.Load(dir + "W1.txt");
            Assert.Equal("W1 a test recording cm", web.Name + " " + web.Comment + " " + web.RealityScale.Unit);
            // The date field is read day first, as the expected month and day show.
            Assert.Equal(new DateTime(2019, 11, 4, 9, 5, 0), web.RegistDateTime);
            Assert.Equal(new Point(1000, 10), web.RealityScale.XCal);
            Assert.Equal(new Point(500, 500), web.Origin);
            Assert.Equal(4, web.Frame.Nodes.Count);
            Assert.Equal(new[] { new Point(500, 550), new Point(500, 700), new Point(500, 900) }, web.Radii[1].Nodes.Select(n => n.Point));
            // Same, not just equal: the AuxSpiral node shares the radius's node object.
            Assert.Same(web.Radii[0].Nodes[1], web.AuxSpiral.Nodes[0].CoNode);
            Assert.Equal(2, web.Hub.Nodes.Count);
            Assert.Empty(web.CapSpiral.Nodes);
        }

        static void ClickWebPoint(TheseusAD.TheseusAD app, Point p)
        {
            // Web coordinates map to window pixels: scale by the web-to-window factor times the
            // user zoom, then add X0Web or Y0Web and the pan. Worked: with f = 2, X0Web 10 and pan
            // 30, web x 5 lands at 10 + 30 + 10 = 50.
            float f = app.World.Web.GetWebTimesWindowScale() * app.UserScale;
            Point pan = app.UserTranslate;
            int x = (int)Math.Round(Get<float>(app, "X0Web") + pan.X + p.X * f);
            int y = (int)Math.Round(Get<float>(app, "Y0Web") + pan.Y + p.Y * f);
            Raise(app, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        /// <summary>Paints the main window into a bitmap through its own Paint handler.</summary>
        static Bitmap Snapshot(TheseusAD.TheseusAD app)
        {
            var bmp = new Bitmap(app.ClientSize.Width, app.ClientSize.Height);
            using (var g = Graphics.FromImage(bmp))
                Raise(app, "OnPaint", new PaintEventArgs(g, app.ClientRectangle));
            return bmp;
        }

        /// <summary>
        /// Compares every second pixel in x and y, a quarter of them, reading b at a's coordinates.
        /// So b must be at least as large as a, which holds for snapshots of one window.
        /// </summary>
        static bool SamePixels(Bitmap a, Bitmap b)
        {
            for (int x = 0; x < a.Width; x += 2)
                for (int y = 0; y < a.Height; y += 2)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y)) return false;
            return true;
        }
    }
}
