/*
 * Loads a web description from a text file into a World, draws it zoomed and panned in a view
 * beside a node info panel and a log box, and drives a step-by-step spider simulation from menu
 * commands. Desktop settings are read from a key = value file before the web loads, because they
 * may change WebFilename, and are written back when the form closes. InitSimulation reloads the
 * web and places the spider, RunSimulationOneStep advances it, and the batch runners loop over
 * that step until Escape sets StopWebBuilding or the spider goes inactive. Clicks are mapped to
 * web coordinates with the origin and scale stored by the last paint. Log parses inline tags to
 * colour the text it writes to the log box.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System;

namespace TheseusAD
{
    public class TheseusAD : Form
    {
        /// <summary>
        /// Prefix of the window caption; ShowSimulationStep appends the step counter to it.
        /// </summary>
        public string AppTitle = "Theseus AD v0.1, (c) 2019, Jane Doe & John Roe";

        /// <summary>
        /// The data folders below are built by plain string concatenation, so MainPath has to end
        /// with a path separator.
        /// </summary>
        public static string MainPath = EvdeFen.Utils.GetAppPath();
        public static string UserAppDataPath = Application.UserAppDataPath;

        public static string WebTVPath = MainPath + @"webs_TV\";
        public static string WebTxtPath = MainPath + @"webs_txt\";
        /// <summary>
        /// Bare web names, without folder or extension. The constructor and LoadDesktop read only
        /// the first entry, as the fallback web, joined as WebTxtPath + name + ".txt".
        /// </summary>
        public string[] WebFilenames = {
                            "S347_1104",// 0
                            "S419.1012",// 1
                            "S538.0901H",// 2
                            "S593.0313_calib_guessed",// 3
                            "S630.20501",// 4
                            "S631.20404",// 5
                            "S643.20410",// 6
                            "S645.20511",// 7
                        };
        /// <summary>
        /// Full path of the current web file; it comes from the default, the desktop file or the
        /// Open dialog, and SaveDesktop stores it.
        /// </summary>
        public string WebFilename;

        /// <summary>
        /// Set in the constructor; the static Log methods write through it, so they need it set
        /// before they are called.
        /// </summary>
        public static TheseusAD App;
        public World World;

        /// <summary>
        /// User zoom, multiplied onto the web's own fit-to-window scale; the mouse wheel changes it
        /// and keeps it at 0.1 or above.
        /// </summary>
        public float UserScale = 1;
        /// <summary>
        /// User pan in screen pixels; Paint adds it to the centring origin and ScreenPoint2WebPoint
        /// subtracts it.
        /// </summary>
        public Point UserTranslate = new Point(0, 0);

        /// <summary>
        /// Screen position of the web's drawing origin that centres the web in SimulationViewRect;
        /// every paint recomputes it, and click mapping reads the value from the last paint.
        /// </summary>
        float X0Web;
        float Y0Web;

        bool ViewNodes = false;
        bool ViewRuler = true;
        bool ViewGrid = false;
        public bool DebugMarkThreads = false;

        /// <summary>
        /// Escape sets it and every run command clears it; the batch loops test it before each
        /// step.
        /// </summary>
        bool StopWebBuilding = false;
        /// <summary>
        /// Count of spider actions since InitSimulation; Fast Backward uses it to work out how far
        /// to replay.
        /// </summary>
        int SimulationStep = 0;
        /// <summary>
        /// Step count for Run N Steps, kept in the desktop file.
        /// </summary>
        int NSimulationSteps = 3000;

        public static Color MarkNodeColor = Color.Pink;

        public static Font FontMain = new Font("Consolas", 36, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        public static Font FontSmall = new Font("Consolas", 24, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        public static Font FontLog = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        public static Font FontLogBold = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));

        /// <summary>
        /// Cluster searched by clicks and arrow keys; each load resets it to the auxiliary spiral,
        /// and the C key moves it to a co-node's cluster.
        /// </summary>
        Cluster SelectedWebCluster;
        /// <summary>
        /// Both rectangles are computed by SetWebScreenSize.
        /// </summary>
        Rectangle SimulationViewRect;
        Rectangle NodeInfoViewRect;

        /// <summary>
        /// Lines for the info panel; each selection rebuilds them, and they are drawn only while a
        /// node is marked.
        /// </summary>
        List<string> NodeInfoMessages = new List<string>();

        /// <summary>
        /// DragStart holds the press position minus the pan, so during a drag the new pan is simply
        /// the mouse position minus DragStart.
        /// </summary>
        bool IsWebDragged;
        Point DragStart;

        ParametersForm ParametersForm;

        public static bool ViewWebLegend = false;

        public string DesktopFilename = UserAppDataPath + @"\desktop.txt";

        private IContainer components;
        private MenuStrip MainMenuStrip;
        private ToolStripMenuItem FileMenuItem;
        private ToolStripMenuItem OpenMenuItem;
        private ToolStripMenuItem QuitMenuItem;
        private ToolStripMenuItem EditMenu;
        private ToolStripMenuItem SimulationMenu;
        private ToolStripMenuItem InitSpiderMenuItem;
        private ToolStripMenuItem RunMenuItem;
        private ToolStripMenuItem RunNStepsMenuItem;
        private ToolStripMenuItem Run1StepMenuItem;
        private ToolStripMenuItem ViewMenu;
        private ToolStripMenuItem ShowNodesMenuItem;
        private ToolStripMenuItem ShowWebLegendMenuItem;
        public RichTextBox RTB;
        private ToolStripMenuItem ShowRulerMenuItem;
        private ToolStripMenuItem ShowGridMenuItem;
        private ToolStripMenuItem FastForwardMenuItem;
        private ToolStripMenuItem FastBackwardMenuItem;
        private ToolStripMenuItem DebugMenu;
        private ToolStripMenuItem MarkThreadsMenuItem;
        private ToolStripMenuItem EditParametersMenuItem;
        private ToolStripMenuItem RunToCompletionMenuItem;

        /// <summary>
        /// The order of steps matters: App is set before anything can log, InitializeComponent
        /// creates RTB before its colours and handlers are set, and LoadDesktop runs before LoadWeb
        /// and InitViewMenus because it may replace WebFilename and the view flags they apply.
        /// </summary>
        public TheseusAD()
        {
            App = this;
            WebFilename = WebTxtPath + WebFilenames[0] + ".txt";
            StartPosition = FormStartPosition.CenterScreen;

            // Double buffering with user painting keeps the whole-web redraw on each Refresh from
            // flickering during runs.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            
            InitializeComponent();
            
            Text = AppTitle;
            BackColor = Color.Black;

            RTB.BackColor = Color.FromArgb(81, 97, 145);
            RTB.ForeColor = Color.LightGray;

            Paint += MainForm_Paint;
            SizeChanged += MainForm_SizeChanged;
            MouseClick += MainForm_MouseClick;
            MouseDown += MainForm_MouseDown;
            MouseUp += MainForm_MouseUp;
            MouseMove += MainForm_MouseMove;

            RTB.KeyDown += RTB_KeyDown;
            // While a run hides RTB, the form itself gets the keys, Escape among them.
            KeyDown += RTB_KeyDown;
            MouseWheel += MainForm_MouseWheel;

            // Startup facts are built with verbose output off, then verbosity is turned back on
            // for later rule output.
            RuleSystem.Verbose = false;
            RuleSystem.InitStartupFacts();
            RuleSystem.Verbose = true;

            LoadDesktop();
            LoadWeb();
            InitViewMenus();
            
            // Changing Size here raises SizeChanged, whose handler lays out the view rectangles
            // and the log box now that the controls exist.
            Size = new Size(1110, 1000);
        }

        /// <summary>
        /// Cleared around batch runs so the skipped steps do not fill the log box; it is static
        /// because Log is static.
        /// </summary>
        private static bool LogEnabled = true;

        /// <summary>
        /// Replaces World with a fresh one read from WebFilename. If the file is missing it returns
        /// early and keeps the previous World, which is still null at startup, so paint and mouse
        /// handlers check for null.
        /// </summary>
        private void LoadWeb()
        {
            if (!File.Exists(WebFilename)) return;

            World = new World();
            World.Web.Load(WebFilename);
            World.Web.SetNodesVisible(ViewNodes);
            World.Web.CapSpiral.Visible = true;
            // Selection restarts on the auxiliary spiral because the previous cluster belonged to
            // the replaced World.
            SelectedWebCluster = World.Web.AuxSpiral;
        }

        /// <summary>
        /// Blank lines and lines without '=' are skipped, as are the header and footer SaveDesktop
        /// writes, and unknown keys are ignored. A later duplicate key overwrites an earlier one. A
        /// flag is true only for the exact text True, which is the form bool.ToString writes.
        /// </summary>
        private void LoadDesktop()
        {
            if (!File.Exists(DesktopFilename)) return;

            StreamReader sr = new StreamReader(DesktopFilename);
            string line = "";
            while ((line = sr.ReadLine()) != null)
            {
                if (line.Trim() != "")
                {
                    // The value is the text between the first and second '='. NSimulationSteps
                    // must parse as an integer, or int.Parse throws.
                    string[] words = line.Split('=');
                    if (words.Length > 1)
                    {
                        string key = words[0].Trim();
                        string val = words[1].Trim();
                        if (key == "WebFilename") WebFilename = val;
                        if (key == "NSimulationSteps") NSimulationSteps = int.Parse(val);
                        if (key == "ViewNodes") ViewNodes = val == "True";
                        if (key == "ViewRuler") ViewRuler = val == "True";
                        if (key == "ViewGrid") ViewGrid = val == "True";
                        if (key == "ViewWebLegend") ViewWebLegend = val == "True";
                    }
                }
            }
            sr.Close();

            // A stored path that no longer exists falls back to the first bundled web, so LoadWeb
            // normally has a file to read.
            if (!File.Exists(WebFilename))
            {
                WebFilename = WebTxtPath + WebFilenames[0] + ".txt";
            }
        }

        /// <summary>
        /// Writes the same keys LoadDesktop reads; its header and footer lines contain no '=', so
        /// reading skips them. OnFormClosing calls it.
        /// </summary>
        private void SaveDesktop()
        {
            StreamWriter sw = new StreamWriter(DesktopFilename);
            sw.WriteLine("--- Theseus AD Desktop File ---");
            sw.WriteLine();
            sw.WriteLine("WebFilename = " + WebFilename);
            sw.WriteLine("NSimulationSteps = " + NSimulationSteps);
            sw.WriteLine("ViewNodes = " + ViewNodes.ToString());
            sw.WriteLine("ViewRuler = " + ViewRuler.ToString());
            sw.WriteLine("ViewGrid = " + ViewGrid.ToString());
            sw.WriteLine("ViewWebLegend = " + ViewWebLegend.ToString());
            sw.WriteLine();
            sw.WriteLine("-----------------------------");
            sw.Close();
        }

        //----------------------------------
        #region Logging

        public static void Log(string message)
        {
            // Text may embed tags of the form </attr>. Each tag applies to the text after it: bold
            // or regular switches the weight, and any other attr is taken as a colour name. For
            // example, "a</red>b</bold>c" writes a plainly, then b in red, then c in red bold.
            if (!LogEnabled) return;

            string[] ls = message.Split(new string[] { "</" }, StringSplitOptions.None);
            // Without a tag the split yields a single piece, and the message is written with the
            // box's own colours.
            if(ls.Count()==1)
            {
                App.RTB.AppendText(message);
                return;
            }

            App.RTB.AppendText(ls[0]);

            // Tagged pieces start from white and regular, not from the box's fore colour, and the
            // colour and weight carry over from tag to tag.
            Color currentColor = Color.White;
            bool currentBold = false;

            for (int i = 1; i < ls.Count(); i++)
            {
                // Each piece after a split needs a '>' that ends its attribute; the rest of the
                // piece is the text to write.
                int j = ls[i].IndexOf('>');

                string attr = ls[i].Substring(0, j);
                string messageChunk = ls[i].Substring(j + 1, ls[i].Length - j - 1);

                if (attr.Contains("bold")) currentBold = true;
                if (attr.Contains("regular")) currentBold = false;
                if (!attr.Contains("bold") && !attr.Contains("regular"))
                    currentColor = Color.FromName(attr);

                App.RTB.AppendText(messageChunk, currentColor, currentBold);
            }
        }

        public static void LogLine(string s)
        {
            Log(s + "\n");
        }

        #endregion

        //-----------------------------------------

        #region Menus

        private void OpenMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.InitialDirectory = TheseusAD.WebTxtPath;
            ofd.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            ofd.RestoreDirectory = true;

            // Choosing a file reloads the web, redoes the layout and repaints; cancelling leaves
            // the current web as it is.
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                WebFilename = ofd.FileName;
                LoadWeb();
                SetWebScreenSize();
                Refresh();
            }
        }

        private void QuitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeMenuItem_Click(object sender, EventArgs e)
        {
            StopWebBuilding = false;
            InitSimulation();
            Refresh();
        }

        private void EditParametersMenuItem_Click(object sender, EventArgs e)
        {
            // A new window is created on each use and given RuleSystem.StartupFacts to edit.
            ParametersForm = new ParametersForm();
            ParametersForm.Facts = RuleSystem.StartupFacts;
            ParametersForm.AddParameters();
            ParametersForm.Show();
        }

        private void RunMenuItem_Click(object sender, EventArgs e)
        {
            StopWebBuilding = false;
            RunSimulation();
        }

        private void Run1StepMenuItem_Click(object sender, EventArgs e)
        {
            StopWebBuilding = false;
            RunSimulationOneStep();
            Refresh();
        }

        private void RunNStepsMenuItem_Click(object sender, EventArgs e)
        {
            StopWebBuilding = false;
            LogEnabled = false;
            // Restarting from step 0 makes the result the web after NSimulationSteps steps from
            // the start, whatever the current step. The run stops earlier if Escape is pressed or
            // the spider goes inactive. Logging is off for the batch and turned back on
            // afterwards.
            InitSimulation();
            RunSimulationForNSteps(NSimulationSteps);
            Refresh();
            LogEnabled = true;
        }

        private void RunToCompletionMenuItem_Click(object sender, EventArgs e)
        {
            StopWebBuilding = false;
            LogEnabled = false;
            // Unlike Run N Steps, this continues from the current state without reinitialising.
            RunSimulationToCompletion();
            Refresh();
            LogEnabled = true;
        }

        private void FastForwardMenuItem_Click(object sender, EventArgs e)
        {
            StopWebBuilding = false;
            LogEnabled = false;
            // Continues 20 steps from the current state.
            RunSimulationForNSteps(20);
            Refresh();
            LogEnabled = true;
        }

        private void FastBackwardMenuItem_Click(object sender, EventArgs e)
        {
            StopWebBuilding = false;
            LogEnabled = false;

            // Stepping back works by replaying. For example, at step 57 n is 37, so the simulation
            // restarts and runs 37 steps. At step 12, n clamps to 0 and only the restart remains.
            int n = Math.Max(SimulationStep - 20, 0);
            InitSimulation();
            RunSimulationForNSteps(n);

            Refresh();
            LogEnabled = true;
        }

        private void MarkThreadsMenuItem_Click(object sender, EventArgs e)
        {
            DebugMarkThreads = !DebugMarkThreads;
            MarkThreadsMenuItem.Checked = DebugMarkThreads;
            Refresh();
        }

        private void InitViewMenus()
        {
            // Sets the check marks to match the flags that LoadDesktop may have changed.
            ShowNodesMenuItem.Checked = ViewNodes;
            ShowWebLegendMenuItem.Checked = ViewWebLegend;
            ShowRulerMenuItem.Checked = ViewRuler;
            ShowGridMenuItem.Checked = ViewGrid;
            
            MarkThreadsMenuItem.Checked = DebugMarkThreads;
        }

        private void ShowNodesMenuItem_Click(object sender, EventArgs e)
        {
            ViewNodes = !ViewNodes;
            // Node visibility is held in the web itself, so the flag must be pushed to it as well
            // as to the menu.
            World.Web.SetNodesVisible(ViewNodes);
            Refresh();
            ShowNodesMenuItem.Checked = ViewNodes;
        }

        private void ShowRulerMenuItem_Click(object sender, EventArgs e)
        {
            ViewRuler = !ViewRuler;
            ShowRulerMenuItem.Checked = ViewRuler;
            Refresh();
        }

        private void ShowGridMenuItem_Click(object sender, EventArgs e)
        {
            ViewGrid = !ViewGrid;
            ShowGridMenuItem.Checked = ViewGrid;            
            Refresh();
        }

        private void ShowWebLegendMenuItem_Click(object sender, EventArgs e)
        {
            ViewWebLegend = !ViewWebLegend;
            ShowWebLegendMenuItem.Checked = ViewWebLegend;
            Refresh();
        }

        #endregion

        //---------------------------------------

        #region MouseNodeInteraction

        private string PointToString(Point p)
        {
            return "(" + p.X + ", " + p.Y + ")";
        }

        /// <summary>
        /// Adds two lines. The first is a header with the class name, CId, index and state, where
        /// THREAD wins over JOINT and anything else is LOSE. The second shows the point with its
        /// neighbours, with [START] or [END] where the previous or next node is null.
        /// </summary>
        private void WriteNodeInfo(string title, Node node, int nodeId, Node prevNode, Node nextNode)
        {
            string s = node.ThreadConnected ? "THREAD" : (node.IsJoint ? "JOINT" : "LOSE");
            NodeInfoMessages.Add(title + "\t" + node.ClassName + " [" + node.CId + "][" + nodeId + "] " + s);
            if (prevNode != null && nextNode != null)
                NodeInfoMessages.Add("Point\t" + PointToString(prevNode.Point) + " > " + PointToString(node.Point) + " > " + PointToString(nextNode.Point));
            else if (prevNode != null)
                NodeInfoMessages.Add("Point\t" + PointToString(prevNode.Point) + " > " + PointToString(node.Point) + " > [END]");
            else
                NodeInfoMessages.Add("Point\t[START] > " + PointToString(node.Point) + " > " + PointToString(nextNode.Point));
        }

        private void SelectNodeAndWriteNodeInfo(Point p)
        {
            // All nodes are hidden and only the selected cluster's nodes are shown, so the marked
            // node is seen in the context of its cluster.
            World.Web.SetNodesVisible(false);
            SelectedWebCluster.NodesVisible = true;

            Node node = SelectedWebCluster.GetNodeNear(p);
            int? id = SelectedWebCluster.GetNodeIdNear(p);
            // A non-null MarkP doubles as the selection flag: it enables the arrow and C keys and
            // the info lines.
            World.Web.MarkP = node.Point;
            NodeInfoMessages = new List<string>();

            WriteNodeInfo("Main", node, id.Value, SelectedWebCluster.GetPrevNode(node), SelectedWebCluster.GetNextNode(node));
            if (node.CoNode != null)
            {
                Cluster coCluster = World.Web.GetCluster(node.CoNode);
                // The co-node line is written with index 0, because its index in its own cluster
                // is not looked up.
                WriteNodeInfo("CoNo", node.CoNode, 0, coCluster.GetPrevNode(node.CoNode), coCluster.GetNextNode(node.CoNode));
            }
            else
            {
                NodeInfoMessages.Add("CoNo = null");
            }
        }

        /// <summary>
        /// Inverse of the paint transform: subtract the centring origin and the pan, then divide by
        /// the combined scale. For example, with X0Web 100, pan X 20 and scale 0.5, screen x 220
        /// maps to (220 - 100 - 20) / 0.5 = 200.
        /// </summary>
        private Point ScreenPoint2WebPoint(Point p)
        {
            int x = p.X - (int)X0Web - UserTranslate.X;
            int y = p.Y - (int)Y0Web - UserTranslate.Y;

            float f = World.Web.GetWebTimesWindowScale() * UserScale;
            return new Point((int)Math.Round(x / f), (int)Math.Round(y / f));
        }

        private void HandleNodeSelection(Point screenPoint)
        {
            Point p = ScreenPoint2WebPoint(screenPoint);
            
            // Two points are compared through the nodes they snap to. A click that lands on the
            // marked node turns the selection off and restores the user's node visibility; any
            // other click selects the nearest node.
            if (World.Web.MarkP != null)
            {
                Node node = SelectedWebCluster.GetNodeNear(p);
                Node marked = SelectedWebCluster.GetNodeNear(World.Web.MarkP.Value);
                if (node.Point == marked.Point)
                {
                    World.Web.MarkP = null;
                    World.Web.SetNodesVisible(ViewNodes);
                    Refresh();
                    return;
                }
            }

            SelectNodeAndWriteNodeInfo(p);
            Refresh();
        }

        private void SelectNextNodeInCluster()
        {
            Node node = SelectedWebCluster.GetNodeNear(World.Web.MarkP.Value);
            Node next = SelectedWebCluster.GetNextNode(node);

            // At the cluster's end GetNextNode returns null, and the mark stays where it is.
            if (next != null)
                SelectNodeAndWriteNodeInfo(next.Point);

            Refresh();
        }

        private void SelectPreviousNodeInCluster()
        {
            Node node = SelectedWebCluster.GetNodeNear(World.Web.MarkP.Value);
            Node prev = SelectedWebCluster.GetPrevNode(node);

            if (prev != null)
                SelectNodeAndWriteNodeInfo(prev.Point);

            Refresh();
        }

        private void SwitchToCoCluster()
        {
            // The node is found in the current cluster before SelectedWebCluster changes. The
            // selection then moves to the co-node in its own cluster, so the arrow keys walk that
            // cluster afterwards.
            Node node = SelectedWebCluster.GetNodeNear(World.Web.MarkP.Value);
            if (node.CoNode != null)
            {
                SelectedWebCluster = World.Web.GetCluster(node.CoNode);
                SelectNodeAndWriteNodeInfo(node.CoNode.Point);
            }
            Refresh();
        }



        #endregion

        // ------ Simulation ------

        public void ShowSimulationStep()
        {
            // Padded to three digits, so step 7 shows as 007; larger counts simply show more
            // digits.
            Text = AppTitle + " - Simulation Step : " + SimulationStep.ToString("000");
        }

        /// <summary>
        /// Each run starts from the web as stored in its file: the web is reloaded, the layout
        /// refitted, the CapSpiral removed, and the spider activated and placed before the first
        /// cap node is made.
        /// </summary>
        public void InitSimulation()
        {
            SimulationStep = 0;
            ShowSimulationStep();

            LoadWeb();
            SetWebScreenSize();

            World.Web.RemoveCapSpiral();
            World.Spider.IsActive = true;
            World.PlaceSpiderInWebAutomatically();
            World.MakeInitialCapNode();
        }

        public void RunSimulationOneStep()
        {
            // A spider at (0, 0) counts as not placed. That call initialises the simulation
            // instead of acting and does not advance the step count.
            if (World.GetSpiderPos() == new Point(0, 0))
            {
                InitSimulation();
                return;
            }

            // When the spider is inactive the step does nothing, and that state also ends every
            // run loop.
            if (World.Spider.IsActive)
            {
                SimulationStep++;
                ShowSimulationStep();
                World.Spider.Act();
            }
        }

        public void RunSimulationForNSteps(int numSteps)
        {
            // The log box stays hidden for the batch, and Paint skips the info panel while it is
            // hidden.
            RTB.Visible = false;
            for (int i = 0; i < numSteps && !StopWebBuilding && World.Spider.IsActive; i++)
                RunSimulationOneStep();
            RTB.Visible = true;
        }

        public void RunSimulationToCompletion()
        {
            RTB.Visible = false;
            // The 10000 limit counts from the start of the simulation, not from this call.
            while (!StopWebBuilding && World.Spider.IsActive && SimulationStep < 10000)
                RunSimulationOneStep();
            RTB.Visible = true;
        }

        public void RunSimulation()
        {
            RTB.Visible = false;
            while (!StopWebBuilding && World.Spider.IsActive)
            {
                RunSimulationOneStep();
                Refresh();
                // Pumping messages after each repaint lets the Escape key reach RTB_KeyDown and
                // set StopWebBuilding while this loop runs.
                Application.DoEvents();
            }
            RTB.Visible = true;
            Refresh();
        }

        // ------------ Form Callbacks ---------

        #region Mouse Interaction, Key Press

        private void MainForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsWebDragged && e.Button == MouseButtons.Right)
            {
                UserTranslate = new Point(e.X - DragStart.X, e.Y - DragStart.Y);
                Refresh();
            }
        }

        private void MainForm_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                IsWebDragged = false;
        }

        private void MainForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (!IsWebDragged)
                    DragStart = new Point(e.X - UserTranslate.X, e.Y - UserTranslate.Y);
                IsWebDragged = true;
            }
        }

        private void MainForm_MouseWheel(object sender, MouseEventArgs e)
        {
            // A standard wheel notch reports a Delta of 120, so each notch changes the zoom by
            // 0.2: 1.0 becomes 1.2 going up or 0.8 going down. The floor keeps the zoom from
            // reaching zero or going negative.
            UserScale += e.Delta / 120f * 0.2f;
            if (UserScale <= 0.1f) UserScale = 0.1f;
            Refresh();
        }

        private void MainForm_MouseClick(object sender, MouseEventArgs e)
        {
            // There is nothing to pick before a web is loaded.
            if (World == null) return;

            if (e.Button == MouseButtons.Left)
                HandleNodeSelection(new Point(e.X, e.Y));
        }

        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            SetWebScreenSize();
            Refresh();
        }

        private void RTB_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape sets the stop flag even when no web is loaded; the arrow and C keys act only
            // while a node is marked. Every key is marked as handled.
            if(e.KeyCode==Keys.Escape)
            {
                StopWebBuilding = true;
            }

            if (World == null) return;

            if (World.Web.MarkP != null)
            {

                if (e.KeyCode ==  Keys.Right)
                {
                    SelectNextNodeInCluster();
                }
                if (e.KeyCode == Keys.Left)
                {
                    SelectPreviousNodeInCluster();
                }
                if (e.KeyCode == Keys.C)
                {
                    SwitchToCoCluster();
                }
            }

            e.Handled = true;

        }

        // ------------------- View ---------------------

        private void SetWebScreenSize()
        {
            // Splits the form into the web view on the left and a 300 pixel column on the right,
            // with the info panel above the log box. For a 1110 by 1000 form, the view is (5, 30,
            // 779, 926), the panel is (789, 30, 299, 190), and the log box sits at y 226 with
            // height 731.
            int appX0 = 0;
            int appY0 = 25;

            int d = 5;
            int e = 5;

            int width = 300;
            int wx = this.Width - 16 - width - d;

            int webX0 = appX0 + d;
            int webY0 = appY0 + e;
            int webWidth = wx - appX0 - 2 * d;
            int webHeigth = this.Height - 39 - appY0 - 2 * e;

            SimulationViewRect = new Rectangle(webX0, webY0, webWidth, webHeigth);

            int wx0 = wx;
            int wy0 = webY0;
            int wwidth = width - 1;
            int wheight = 190;
            NodeInfoViewRect = new Rectangle(wx0, wy0, wwidth, wheight);

            int rx = wx;
            int ry = wy0 + wheight + 6;
            int rwidth = width;
            int rheight = webY0 + webHeigth - ry + 1;

            RTB.Location = new Point(rx, ry);
            RTB.Size = new Size(rwidth, rheight);
        }

        private void WriteWebInfo(Graphics g, int x0, int y0, int lineNo, string s)
        {
            // Info lines are 18 pixels apart, counted from y0.
            g.DrawString(s, FontLog, Brushes.White, x0, y0 + lineNo * 18);
        }
        
        private void RenderWebInfo(Graphics g)
        {
            // The panel is filled with the log box colour. The first line shows the web name and
            // its registration date, then one line is left blank, and the node lines follow only
            // while a node is marked.
            using (var brush = new SolidBrush(RTB.BackColor)) g.FillRectangle(brush, NodeInfoViewRect);
            g.DrawRectangle(Pens.LightGray, NodeInfoViewRect);

            if (World == null) return;

            // info
            int x0 = NodeInfoViewRect.Location.X + 10;
            int y0 = NodeInfoViewRect.Location.Y + 10;
            WriteWebInfo(g, x0, y0, 0, "Web\t" + World.Web.Name + " [" + World.Web.RegistDateTime.ToString("yyyy-MM-dd") + "]");

            if (World.Web.MarkP != null)
            {
                for (int i = 0; i < NodeInfoMessages.Count; i++)
                    WriteWebInfo(g, x0, y0, i + 2, NodeInfoMessages[i]);
            }
        }

        private void RenderRuler(Graphics g)
        {
            // The ruler is inset 10 pixels from the view's corner and scaled by window scale times
            // user zoom, without pan or centring, so it stays in place while the web is dragged.
            // The transform is undone in reverse order afterwards.
            float f = World.Web.GetWindowScale() * UserScale;
            g.TranslateTransform(SimulationViewRect.X + 10, SimulationViewRect.Y + 10);
            g.ScaleTransform(f, f);

            ScaleRuler.Render(g, World.Web);

            g.ScaleTransform(1 / f, 1 / f);
            g.TranslateTransform(-SimulationViewRect.X - 10, -SimulationViewRect.Y - 10);
        }

        private void RenderRulerGrid(Graphics g)
        {
            // Uses the same screen-anchored transform as RenderRuler; Paint draws the grid before
            // the web, so the web lies on top of it.
            float f = World.Web.GetWindowScale() * UserScale;
            g.TranslateTransform(SimulationViewRect.X + 10, SimulationViewRect.Y + 10);
            g.ScaleTransform(f, f);

            ScaleRuler.RenderGrid(g, World.Web);

            g.ScaleTransform(1 / f, 1 / f);
            g.TranslateTransform(-SimulationViewRect.X - 10, -SimulationViewRect.Y - 10);
        }

        private void MainForm_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // The drawing order is frame, optional grid, the web in its own transform, the ruler
            // in screen space, and the info panel last.
            g.DrawRectangle(Pens.LightGray, SimulationViewRect);

            if (World == null)
            {
                RenderWebInfo(g);
                return;
            }
              
            if (ViewGrid)
            {
                RenderRulerGrid(g);
            }
            
            // --- render ---
            
            float w = World.Web.GetWebTimesWindowScale() * UserScale;

            // The web's extent times the scale is centred in the view. For example, a web 400
            // units wide at w = 2, in a view starting at x 5 and 780 wide, gives X0Web = 5 + 390 -
            // 400 = -5.
            int webDX = World.Web.MaxXY.X - World.Web.MinXY.X;
            int webDY = World.Web.MaxXY.Y - World.Web.MinXY.Y;
            X0Web = SimulationViewRect.X + SimulationViewRect.Width / 2 - (webDX * w) / 2;
            Y0Web = SimulationViewRect.Y + SimulationViewRect.Height / 2- (webDY * w) / 2;

            // A web point maps to the origin plus the pan plus w times the point;
            // ScreenPoint2WebPoint inverts this mapping.
            g.TranslateTransform(X0Web + UserTranslate.X, Y0Web + UserTranslate.Y);
            g.ScaleTransform(w, w);

            World.Render(g);

            // spider
            World.Web.RealityScale.CM2WebPoints(1.54 * 10);
            World.Web.RealityScale.CM2WebPoints(1.85 * 10);

            // restore transform
            g.ScaleTransform(1 / w, 1 / w);
            g.TranslateTransform(-X0Web - UserTranslate.X, -Y0Web - UserTranslate.Y);

            if (ViewRuler)
            {
                RenderRuler(g);
            }

            if(RTB.Visible)
            RenderWebInfo(g);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Desktop settings are written on every close request, after the base handler has run.
            base.OnFormClosing(e);
            SaveDesktop();
        }
        #endregion

        #region Form Layout

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the menus and the log box and wires each menu item to its handler. The log box
        /// colours and placement set here are replaced by the constructor and by SetWebScreenSize.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TheseusAD));
            MainMenuStrip = new MenuStrip();
            FileMenuItem = new ToolStripMenuItem();
            OpenMenuItem = new ToolStripMenuItem();
            QuitMenuItem = new ToolStripMenuItem();
            EditMenu = new ToolStripMenuItem();
            SimulationMenu = new ToolStripMenuItem();
            EditParametersMenuItem = new ToolStripMenuItem();
            InitSpiderMenuItem = new ToolStripMenuItem();
            RunMenuItem = new ToolStripMenuItem();
            Run1StepMenuItem = new ToolStripMenuItem();
            RunNStepsMenuItem = new ToolStripMenuItem();
            RunToCompletionMenuItem = new ToolStripMenuItem();
            FastForwardMenuItem = new ToolStripMenuItem();
            FastBackwardMenuItem = new ToolStripMenuItem();
            DebugMenu = new ToolStripMenuItem();
            MarkThreadsMenuItem = new ToolStripMenuItem();
            ViewMenu = new ToolStripMenuItem();
            ShowNodesMenuItem = new ToolStripMenuItem();
            ShowRulerMenuItem = new ToolStripMenuItem();
            ShowGridMenuItem = new ToolStripMenuItem();
            ShowWebLegendMenuItem = new ToolStripMenuItem();
            RTB = new RichTextBox();
            MainMenuStrip.SuspendLayout();
            SuspendLayout();

            // MainMenuStrip
            MainMenuStrip.Items.AddRange(new ToolStripItem[] { FileMenuItem, EditMenu, SimulationMenu, DebugMenu, ViewMenu });
            MainMenuStrip.Location = new Point(0, 0);
            MainMenuStrip.Name = "MainMenuStrip";
            MainMenuStrip.Size = new Size(590, 24);
            MainMenuStrip.TabIndex = 0;
            MainMenuStrip.Text = "MainMenuStrip";

            // FileMenuItem
            FileMenuItem.DropDownItems.AddRange(new ToolStripItem[] { OpenMenuItem, QuitMenuItem });
            FileMenuItem.Name = "FileMenuItem";
            FileMenuItem.Size = new Size(37, 20);
            FileMenuItem.Text = "File";

            // OpenMenuItem
            OpenMenuItem.Name = "OpenMenuItem";
            OpenMenuItem.ShortcutKeys = Keys.Control | Keys.O;
            OpenMenuItem.Size = new Size(146, 22);
            OpenMenuItem.Text = "Open";
            OpenMenuItem.Click += OpenMenuItem_Click;

            // QuitMenuItem
            QuitMenuItem.Name = "QuitMenuItem";
            QuitMenuItem.ShortcutKeys = Keys.Control | Keys.Q;
            QuitMenuItem.Size = new Size(146, 22);
            QuitMenuItem.Text = "Quit";
            QuitMenuItem.Click += QuitMenuItem_Click;

            // EditMenu
            EditMenu.Name = "EditMenu";
            EditMenu.Size = new Size(39, 20);
            EditMenu.Text = "Edit";

            // SimulationMenu
            SimulationMenu.DropDownItems.AddRange(new ToolStripItem[] { EditParametersMenuItem, InitSpiderMenuItem, RunMenuItem, Run1StepMenuItem, RunNStepsMenuItem, RunToCompletionMenuItem, FastForwardMenuItem, FastBackwardMenuItem });
            SimulationMenu.Name = "SimulationMenu";
            SimulationMenu.Size = new Size(76, 20);
            SimulationMenu.Text = "Simulation";

            // EditParametersMenuItem
            EditParametersMenuItem.Name = "EditParametersMenuItem";
            EditParametersMenuItem.ShortcutKeys = Keys.Control | Keys.E;
            EditParametersMenuItem.Size = new Size(217, 22);
            EditParametersMenuItem.Text = "Edit Parameters";
            EditParametersMenuItem.Click += EditParametersMenuItem_Click;

            // InitSpiderMenuItem
            InitSpiderMenuItem.Name = "InitSpiderMenuItem";
            InitSpiderMenuItem.ShortcutKeys = Keys.Control | Keys.I;
            InitSpiderMenuItem.Size = new Size(217, 22);
            InitSpiderMenuItem.Text = "Init Spider";
            InitSpiderMenuItem.Click += InitializeMenuItem_Click;

            // RunMenuItem
            RunMenuItem.Name = "RunMenuItem";
            RunMenuItem.ShortcutKeys = Keys.Control | Keys.R;
            RunMenuItem.Size = new Size(217, 22);
            RunMenuItem.Text = "Run";
            RunMenuItem.Click += RunMenuItem_Click;

            // Run1StepMenuItem
            Run1StepMenuItem.Name = "Run1StepMenuItem";
            Run1StepMenuItem.ShortcutKeys = Keys.Control | Keys.D1;
            Run1StepMenuItem.Size = new Size(217, 22);
            Run1StepMenuItem.Text = "Run 1 Step";
            Run1StepMenuItem.Click += Run1StepMenuItem_Click;

            // RunNStepsMenuItem
            RunNStepsMenuItem.Name = "RunNStepsMenuItem";
            RunNStepsMenuItem.ShortcutKeys = Keys.Control | Keys.D2;
            RunNStepsMenuItem.Size = new Size(217, 22);
            RunNStepsMenuItem.Text = "Run N Steps";
            RunNStepsMenuItem.Click += RunNStepsMenuItem_Click;

            // RunToCompletionMenuItem
            RunToCompletionMenuItem.Name = "RunToCompletionMenuItem";
            RunToCompletionMenuItem.ShortcutKeys = Keys.Control | Keys.C;
            RunToCompletionMenuItem.Size = new Size(217, 22);
            RunToCompletionMenuItem.Text = "Run to Completion";
            RunToCompletionMenuItem.Click += RunToCompletionMenuItem_Click;

            // FastForwardMenuItem
            FastForwardMenuItem.Name = "FastForwardMenuItem";
            FastForwardMenuItem.ShortcutKeys = Keys.Alt | Keys.Right;
            FastForwardMenuItem.Size = new Size(217, 22);
            FastForwardMenuItem.Text = "Fast Forward";
            FastForwardMenuItem.Click += FastForwardMenuItem_Click;

            // FastBackwardMenuItem
            FastBackwardMenuItem.Name = "FastBackwardMenuItem";
            FastBackwardMenuItem.ShortcutKeys = Keys.Alt | Keys.Left;
            FastBackwardMenuItem.Size = new Size(217, 22);
            FastBackwardMenuItem.Text = "Fast Backward";
            FastBackwardMenuItem.Click += FastBackwardMenuItem_Click;

            // DebugMenu
            DebugMenu.DropDownItems.AddRange(new ToolStripItem[] { MarkThreadsMenuItem });
            DebugMenu.Name = "DebugMenu";
            DebugMenu.Size = new Size(54, 20);
            DebugMenu.Text = "Debug";

            // MarkThreadsMenuItem
            MarkThreadsMenuItem.Name = "MarkThreadsMenuItem";
            MarkThreadsMenuItem.ShortcutKeys = Keys.Control | Keys.M;
            MarkThreadsMenuItem.Size = new Size(187, 22);
            MarkThreadsMenuItem.Text = "MarkThreads";
            MarkThreadsMenuItem.Click += MarkThreadsMenuItem_Click;

            // ViewMenu
            ViewMenu.DropDownItems.AddRange(new ToolStripItem[] { ShowNodesMenuItem, ShowRulerMenuItem, ShowGridMenuItem, ShowWebLegendMenuItem });
            ViewMenu.Name = "ViewMenu";
            ViewMenu.Size = new Size(44, 20);
            ViewMenu.Text = "View";

            // ShowNodesMenuItem
            ShowNodesMenuItem.Name = "ShowNodesMenuItem";
            ShowNodesMenuItem.Size = new Size(140, 22);
            ShowNodesMenuItem.Text = "Nodes";
            ShowNodesMenuItem.Click += ShowNodesMenuItem_Click;

            // ShowRulerMenuItem
            ShowRulerMenuItem.Name = "ShowRulerMenuItem";
            ShowRulerMenuItem.Size = new Size(140, 22);
            ShowRulerMenuItem.Text = "Ruler";
            ShowRulerMenuItem.Click += ShowRulerMenuItem_Click;

            // ShowGridMenuItem
            ShowGridMenuItem.Name = "ShowGridMenuItem";
            ShowGridMenuItem.Size = new Size(140, 22);
            ShowGridMenuItem.Text = "Grid";
            ShowGridMenuItem.Click += ShowGridMenuItem_Click;

            // ShowWebLegendMenuItem
            ShowWebLegendMenuItem.Name = "ShowWebLegendMenuItem";
            ShowWebLegendMenuItem.Size = new Size(140, 22);
            ShowWebLegendMenuItem.Text = "Web Legend";
            ShowWebLegendMenuItem.Click += ShowWebLegendMenuItem_Click;

            // RTB
            RTB.BackColor = Color.Black;
            RTB.ForeColor = Color.LightGray;
            RTB.Location = new Point(0, 383);
            RTB.Margin = new Padding(2);
            RTB.Name = "RTB";
            RTB.ReadOnly = true;
            RTB.Size = new Size(591, 98);
            RTB.TabIndex = 1;
            RTB.Text = "";

            // TheseusAD
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(590, 487);
            Controls.Add(RTB);
            Controls.Add(MainMenuStrip);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "TheseusAD";
            Text = "Theseus AD";
            MainMenuStrip.ResumeLayout(false);
            MainMenuStrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion








    }
}
