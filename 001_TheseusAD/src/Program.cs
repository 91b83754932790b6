using System;
using System.Windows.Forms;

namespace TheseusAD {
    /// Starting point of TheseusAD.
    internal static class Program {
        /// Set up and start main form.
        [STAThread]
        private static void Main() {
            // The form is created after the rendering defaults are set, which must happen before
            // any window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new TheseusAD());
        }
    }
}
