/*
 * Checks EvdeFen's helper classes against exact expected values: MathUtils angles and geometry,
 * the Angle type, least-squares regression, string, file, image and drawing helpers, PathFinder's
 * report, the wait form, SoundEngine and Utils. Most inputs are built in memory; the file tests
 * work in temp folders that NewFolder empties first. Tests that change process-wide state, the
 * thread culture and SoundEngine's enabled flag, set it back before they end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using EvdeFen;
using Xunit;

namespace Tests
{
    public class EvdeFenTests
    {
        /// <summary>
        /// Deletes any folder left by an earlier run, so size and newest-write checks see only this
        /// test's files. The result ends in a separator so names can simply be appended.
        /// </summary>
        static string NewFolder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "evdefen_" + name);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir + Path.DirectorySeparatorChar;
        }

        [Fact]
        public void E01_MathUtilsAnglesAndDistances()
        {
            // PolarAngle measures from the positive X axis and stays in the 0 to 2π range in all
            // four quadrants, so (1, -1) gives 7π/4 rather than −π/4.
            Assert.Equal(Math.PI / 4, MathUtils.PolarAngle(1, 1), 9);
            Assert.Equal(3 * Math.PI / 4, MathUtils.PolarAngle(-1, 1), 9);
            Assert.Equal(5 * Math.PI / 4, MathUtils.PolarAngle(-1, -1), 9);
            Assert.Equal(7 * Math.PI / 4, MathUtils.PolarAngle(1, -1), 9);
            Assert.Equal(3 * Math.PI / 2, MathUtils.PolarAngle(0, -5), 3);
            Assert.Equal(0, MathUtils.AngleBetween(new Point(3, 3), new Point(3, 3)));

            // GetRelativeAngle wraps the difference across zero: 0.1 − 6.2 = −6.1 is expected as
            // −6.1 + 2π ≈ 0.18, and the reverse order as about −0.18.
            Assert.Equal(0.1 - 6.2 + MathUtils.TWOPI, MathUtils.GetRelativeAngle(0.1, 6.2), 9);
            Assert.Equal(6.2 - 0.1 - MathUtils.TWOPI, MathUtils.GetRelativeAngle(6.2, 0.1), 9);
            // The degree form wraps the same way: 10 − 350 gives 20.
            Assert.Equal(20, MathUtils.GetRelativeAngleDEG(10, 350), 9);
            Assert.Equal(Math.PI / 2, MathUtils.OppAngle(3 * Math.PI / 2), 9);
            Assert.Equal(-7 + MathUtils.TWOPI, MathUtils.ValidateAngle(-7), 9);

            Point p = new Point(10, 20), q = new Point(73, -41);
            // Moving p by the angle and distance toward q must land back exactly on q after
            // rounding to whole pixels.
            Assert.Equal(q, MathUtils.TranslatePoint(p, MathUtils.AngleBetween(p, q), MathUtils.PointDist(p, q)));
            double x = 1, y = 2;
            MathUtils.TranslatePoint(ref x, ref y, Math.PI / 2, 5);
            // An angle of π/2 moves along Y only: 2 + 5 = 7.
            Assert.Equal(7, y, 9);
        }

        [Fact]
        public void E01_MathUtilsProjections()
        {
            Point a = new Point(0, 0), b = new Point(100, 0);
            // (50, 7) projects inside the segment, so its distance is 7. (120, 3) lies past b, so
            // the distance is to b: √(20² + 3²) = √409.
            Assert.Equal(7, MathUtils.ClosestDistFromSegment(a, b, new Point(50, 7)), 9);
            Assert.Equal(Math.Sqrt(409), MathUtils.ClosestDistFromSegment(a, b, new Point(120, 3)), 9);
            // ClosestPointFromLine uses the unbounded line, so (15, 5) projects to (15, 0), beyond
            // the second point.
            Assert.Equal(new Point(15, 0), MathUtils.ClosestPointFromLine(new Point(0, 0), new Point(10, 0), new Point(15, 5)));

            Assert.Equal(new Point(5, 4), MathUtils.NearestPointOnLine(new Point(5, 0), new Point(5, 10), new Point(9, 4)));
            Assert.Equal(new Point(9, 3), MathUtils.NearestPointOnLine(new Point(0, 3), new Point(10, 3), new Point(9, 8)));
            Assert.Equal(new Point(2, 2), MathUtils.NearestPointOnLine(new Point(0, 0), new Point(4, 4), new Point(4, 0)));
            // When both line points coincide, that shared point is the answer.
            Assert.Equal(new Point(1, 1), MathUtils.NearestPointOnLine(new Point(1, 1), new Point(1, 1), new Point(4, 0)));
        }

        [Fact]
        public void E01_MathUtilsLengthRandomAndClamp()
        {
            double x = 3, y = 4;
            // (3, 4) has length 5, so setting the length to 10 scales both parts by 2.
            MathUtils.SetLength(ref x, ref y, 10);
            Assert.Equal(new[] { 6.0, 8.0 }, new[] { x, y });
            x = 1e-6; y = 0;
            MathUtils.Normalize(ref x, ref y);
            // A vector of length 1e-6 is expected to come back unchanged, not scaled to unit
            // length.
            Assert.Equal(1e-6, x);

            var rand = new Random(7);
            // The fixed seed makes the 4000 samples repeatable. Precision 0 rounds both sides, so
            // the mean must round to 5 and the standard deviation to 2.
            double[] samples = Enumerable.Range(0, 4000).Select(i => MathUtils.GetNormRand(ref rand, 5, 2)).ToArray();
            double mean = samples.Average();
            Assert.Equal(5, mean, 0);
            Assert.Equal(2, Math.Sqrt(samples.Select(s => (s - mean) * (s - mean)).Average()), 0);

            Assert.Equal(3, MathUtils.Clamp(5, 0, 3));
            // With the bounds crossed, the expected result is the second argument, 10.
            Assert.Equal(10, MathUtils.Clamp(5, 10, 0));
        }

        [Fact]
        public void E02_AngleWrapsSumsAndDifferences()
        {
            Assert.Equal(10, (Angle.Deg(350) + Angle.Deg(20)).Deg(), 9);
            // Differences keep their sign: 10 − 30 gives −20, not 340.
            Assert.Equal(-20, (Angle.Deg(10) - Angle.Deg(30)).Deg(), 9);
            Assert.Equal(Math.PI, Angle.Deg(180).Rad(), 9);
        }

        [Fact]
        public void E03_Regression()
        {
            StatUtils.CalculateRegression(new double[] { 1, 2, 3, 4 }, new double[] { 3, 5, 7, 9 }, out double slope, out double intercept, out double r2);
            // The points lie on y = 2x + 1, so the fit is exact and r² is 1.
            Assert.Equal(new[] { 2.0, 1.0, 1.0 }, new[] { slope, intercept, r2 });
            // Worked: the mean of x and of y is 2, Σdx·dy = 1, Σdx² = 2 and Σdy² = 2. So the slope
            // is 1/2 and r² = 1² / (2 · 2) = 0.25.
            StatUtils.CalculateRegression(new double[] { 1, 2, 3 }, new double[] { 1, 3, 2 }, out slope, out intercept, out r2);
            Assert.Equal(0.5, slope, 9);
            Assert.Equal(0.25, r2, 9);

            var day0 = new DateTime(2020, 1, 1);
            var ts = new Dictionary<DateTime, double> { { day0, 10 }, { day0.AddDays(10).AddHours(12), 15 }, { day0.AddDays(30), 25 } };
            // A slope of 0.5 per day holds only if the middle point counts as day 10, with its 12
            // extra hours dropped. Then 10, 15 and 25 lie on 10 + 0.5·day, and the fitted ends are
            // 10 and 25.
            StatUtils.CalculateTimeSeriesRegression(ts, out slope, out intercept, out r2, out double y0, out double y1);
            Assert.Equal(0.5, slope, 9);
            Assert.Equal(new[] { 10.0, 25.0 }, new[] { Math.Round(y0, 9), Math.Round(y1, 9) });
        }

        [Fact]
        public void E04_ArrayAsString()
        {
            Assert.Equal("a, b, c", StringUtils.ArrayAsString(new[] { "a", "b", "c" }));
            // An empty array is expected to throw IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => StringUtils.ArrayAsString(new string[0]));
        }

        [Fact]
        public void E05_FolderSizeAndNewestWrite()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The invariant culture fixes the thousands separator in the formatted size as a
            // comma.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            string dir = NewFolder("files");
            Directory.CreateDirectory(dir + "sub");
            File.WriteAllBytes(dir + "a.bin", new byte[1500]);
            File.WriteAllBytes(Path.Combine(dir + "sub", "b.bin"), new byte[2500]);
            File.SetLastWriteTime(dir + "a.bin", new DateTime(2020, 1, 1));
            File.SetLastWriteTime(Path.Combine(dir + "sub", "b.bin"), new DateTime(2021, 6, 1));
            // The size includes the subfolder: 1500 + 2500 = 4000 bytes. The newest write time
            // also comes from the subfolder's file.
            Assert.Equal("4,000", FileUtilities.GetFolderSize(dir));
            Assert.Equal(new DateTime(2021, 6, 1), FileUtilities.GetLastTouched(dir));
            File.WriteAllBytes(dir + "c.bin", new byte[2500000]);
            // With 2,504,000 bytes in all, the whole-megabyte size is 2. A folder with no files
            // throws.
            Assert.Equal(2, FileUtilities.GetFolderSizeInMB(dir));
            Assert.Throws<InvalidOperationException>(() => FileUtilities.GetLastTouched(NewFolder("empty")));
            Thread.CurrentThread.CurrentCulture = culture;
        }

        [Fact]
        public void E06_ColorArrayFromImage()
        {
            var bmp = new Bitmap(3, 2);
            bmp.SetPixel(0, 0, Color.Red);
            bmp.SetPixel(2, 1, Color.FromArgb(10, 20, 30));
            bmp.SetPixel(1, 1, Color.Blue);
            Color[,] colors = ImageUtils.GetColorArrayFromImage(bmp);
            // The array is indexed [x, y], so its first dimension is the bitmap width, 3.
            Assert.Equal(3, colors.GetLength(0));
            Assert.Equal(Color.Red.ToArgb(), colors[0, 0].ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), colors[1, 1].ToArgb());
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), colors[2, 1].ToArgb());
        }

        [Fact]
        public void E07_DrawDot()
        {
            var bmp = new Bitmap(40, 20);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                DrawUtils.DrawDot(g, 10, 10, 5, Color.Blue, Color.Red);
                DrawUtils.DrawDot(g, new Point(30, 10), 5, Color.Blue, Color.Lime);
            }
            // The centre takes the second colour, and a pixel 8 above the centre stays white,
            // outside radius 5. The left edge at radius 5 is mostly the first colour.
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(10, 10).ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(30, 10).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(10, 2).ToArgb());
            Assert.True(bmp.GetPixel(5, 10).B > 200);
        }

        [Fact]
        public void E08_PathFinder()
        {
            var finder = new PathFinder();
            // Test solves a built-in graph. The path to node 7 is expected to start at node 5,
            // node 5's own path is empty, and each report line holds a node, a number and the
            // path.
            finder.Test();
            Assert.Equal(new[] { 5, 6, 7 }, finder.Paths[7]);
            Assert.Empty(finder.Paths[5]);
            Assert.Contains("7\t3\t[5], [6], [7]\n", finder.OutputSt);
            Assert.StartsWith("Graph structure:", finder.OutputSt);

            // Zero entries mean no edge, so node 2 is unreachable: its path is empty and its
            // report value is int.MaxValue. The report is rebuilt, not appended to the earlier
            // one.
            finder.Solve(new int[,] { { 0, 2, 0 }, { 2, 0, 0 }, { 0, 0, 0 } }, 0);
            Assert.Equal(new[] { 0, 1 }, finder.Paths[1]);
            Assert.Empty(finder.Paths[2]);
            Assert.EndsWith("2\t2147483647\t\n", finder.OutputSt);
            Assert.DoesNotContain("[5], [6], [7]", finder.OutputSt);
        }

        [Fact]
        public void E09_PleaseWaitFormShowsTheMessage()
        {
            // Show returns a form that is already visible, with the message as the text of one of
            // its controls.
            var form = PleaseWaitForm.Show("Loading webs");
            Assert.True(form.Visible);
            Assert.Contains(form.Controls.Cast<System.Windows.Forms.Control>(), c => c.Text == "Loading webs");
            form.Close();
        }

        [Fact]
        public void E12_SoundEnginePlaysWithSlotReuse()
        {
            string dir = NewFolder("sounds");
            File.WriteAllBytes(dir + "a.wav", new byte[] { 1, 2, 3 });
            File.WriteAllBytes(dir + "b.wav", new byte[] { 4 });
            SoundEngine.Init(dir);
            // Buffers get indices in load order, and a missing file throws a plain Exception
            // naming it.
            Assert.Equal(0, SoundEngine.LoadWav("a.wav"));
            Assert.Equal(1, SoundEngine.LoadWav("b.wav"));
            Assert.Equal("Sound file c.wav not found.", Assert.Throws<Exception>(() => SoundEngine.LoadWav("c.wav")).Message);
            Assert.True(SoundEngine.HasBuffer("b.wav"));
            int group = SoundEngine.AddSourceGroup(2);
            Assert.Equal(2, SoundEngine.AddSourceGroup(1) + 1);

            // Each PlaySound call returns the source index it used. The expected numbers check the
            // slot choice after a looped play, a single stop, a group stop and a full stop.
            Assert.Equal(1, SoundEngine.PlaySound(group, "a.wav"));
            Assert.Equal(0, SoundEngine.PlaySound(group, "b.wav", true));
            Assert.Equal(1, SoundEngine.PlaySound(group, "b.wav"));
            SoundEngine.StopSound(0, 1);
            Assert.Equal(0, SoundEngine.PlaySound(group, 0));
            SoundEngine.StopSoundGroup(group);
            Assert.Equal(1, SoundEngine.PlaySound(group, "a.wav", false, 0.5f));
            SoundEngine.StopSounds();
            Assert.Equal(2, SoundEngine.PlaySound(1, 1, false, 1f, 2f));
            SoundEngine.Enabled(false);
            // While the engine is disabled, PlaySound returns -1. Re-enabling afterwards matters
            // because SoundEngine is static.
            Assert.Equal(-1, SoundEngine.PlaySound(group, "a.wav"));
            SoundEngine.Enabled(true);
        }

        [Fact]
        public void E15_AppPathAndIntegers()
        {
            // Because GetAppPath ends in a separator, a folder name can be appended directly. The
            // sample web file is expected in a webs_txt folder beside the test binaries.
            Assert.True(File.Exists(Utils.GetAppPath() + @"webs_txt\S347_1104.txt"));
            Assert.Equal(-12, Utils.GetInt("-12"));
        }
    }
}
