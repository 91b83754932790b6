using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives the TheseusAD main window the way a user does: menu items are clicked, and mouse and
    /// key events are raised on the form and the log box.
    /// </summary>
    public static class Ui
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static string DesktopFile = TheseusAD.TheseusAD.UserAppDataPath + @"\desktop.txt";
        public static string WebFile = TheseusAD.TheseusAD.WebTxtPath + "S347_1104.txt";

        /// <summary>A fresh main window with no desktop.txt, or with the given desktop lines.</summary>
        public static TheseusAD.TheseusAD NewApp(params string[] desktopLines)
        {
            if (File.Exists(DesktopFile)) File.Delete(DesktopFile);
            if (desktopLines.Length > 0) File.WriteAllLines(DesktopFile, desktopLines);
            var app = new TheseusAD.TheseusAD();
            app.Show();
            Application.DoEvents();
            return app;
        }

        public static T Get<T>(object o, string name)
        {
            var f = o.GetType().GetField(name, Any);
            return (T)f.GetValue(f.IsStatic ? null : o);
        }

        public static void Click(object form, string menuItemOrButton)
        {
            object item = Get<object>(form, menuItemOrButton);
            if (item is ToolStripItem menuItem) menuItem.PerformClick();
            else ((Button)item).PerformClick();
        }

        /// <summary>Raises a protected On* event method of a control, as the window system does.</summary>
        public static void Raise(Control c, string onEvent, EventArgs e)
        {
            typeof(Control).GetMethod(onEvent, Any, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        /// <summary>Runs answer on the first tick after a modal dialog opens.</summary>
        public static void WhenDialogOpens(Func<Form, bool> answer)
        {
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.Modal && answer(f)) t.Stop();
            };
            t.Start();
        }

        public static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T t && match(t)) return t;
                var inner = Find(c, match);
                if (inner != null) return inner;
            }
            return null;
        }

        public static string Status(TheseusAD.TheseusAD app)
        {
            return app.World.Spider.CNS.HighCog.RuleSystem.GetFact("actionStatus").Value;
        }
    }
}
