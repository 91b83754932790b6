using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Tests.Ui;

namespace Tests
{
    public class TheseusADJobTests
    {
        [Fact]
        public void T01_StartOpensMainWindowWithDefaultWeb()
        {
            if (File.Exists(DesktopFile)) File.Delete(DesktopFile);
            string seen = null;
            EventHandler idle = null;
            idle = (s, e) =>
            {
                Application.Idle -= idle;
                var app = TheseusAD.TheseusAD.App;
                seen = app.Visible + " " + app.World.Web.Name + " " + app.World.Web.RegistDateTime.ToString("yyyy-MM-dd") + " "
                     + app.World.Web.Radii.Count + " " + app.World.Web.AuxSpiral.Nodes.Count + " " + app.RTB.Visible;
                app.Close();
            };
            Application.Idle += idle;
            typeof(TheseusAD.TheseusAD).Assembly.EntryPoint.Invoke(null, null);
            Assert.Equal("True S347_1104 2019-11-04 16 36 True", seen);
        }

        [Fact]
        public void T02_FileOpenLoadsTheChosenWeb()
        {
            var app = NewApp();
            string other = Path.Combine(Path.GetTempPath(), "other_web.txt");
            File.WriteAllText(other, File.ReadAllText(WebFile).Replace("Name: S347_1104", "Name: OtherWeb"));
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
    }
}
