/*
 * Checks EvdeFen's sprite animation and its 2D spring system through their public members. The
 * sprite tests write a small sheet and a sequence text file into a temp folder, then point
 * SpriteAnimation at that folder with the static SetPath, so later loads by bare file name resolve
 * there. The spring tests build systems from chains, Y webs, bridges and pendulums. They check
 * node and spring indices, stepping, selection, splitting, copying, drawing, cutting and removal.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using EvdeFen;
using Xunit;

namespace Tests
{
    public class EvdeFenSpriteSpringTests
    {
        /// <summary>A caller's sprite: EvdeFen leaves Handle to the subclass.</summary>
        class Hero : Sprite
        {
            /// <summary>
            /// The fourth, sixth and seventh constructor arguments come back as sprite type, action
            /// and action parameters. All frame rectangles expected below start from (10, 20).
            /// </summary>
            public Hero() : base(10, 20, 1, "hero", 1, "idle", "fast") { }
            public SpriteAnimation Animation => SA;
            public override void Handle() => HandleAnimation();
        }

        /// <summary>
        /// Writes the same files on every call and returns the folder with a trailing separator.
        /// Both sprite tests call it before building a Hero, because SetPath is static and the
        /// files must exist first.
        /// </summary>
        static string Sheet()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evdefen_sprites") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            // A 40x20 magenta sheet; frame 0 at (4,2) has red, blue, yellow and lime quadrants,
            // frame 1 at (20,2) is green.
            var bmp = new Bitmap(40, 20);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Magenta);
                g.FillRectangle(Brushes.Red, 4, 2, 8, 8);
                g.FillRectangle(Brushes.Blue, 12, 2, 8, 8);
                g.FillRectangle(Brushes.Yellow, 4, 10, 8, 8);
                g.FillRectangle(Brushes.Lime, 12, 10, 8, 8);
                g.FillRectangle(Brushes.Green, 20, 2, 8, 16);
            }
            bmp.Save(dir + "sheet.png");
            // Each frame line gives the frame's rectangle on the sheet and two more values. The
            // expected bounds fit the last two acting as an x and y offset: frame 02 lands 2
            // pixels right of the sprite's x.
            File.WriteAllLines(dir + "AS_hero.txt", new[] {
                "# hero", "SpriteSheetBitmapName: sheet.png", "Zoom: 1",
                "AnimationSequence: walk, 2, 1", "Frame 01: 4, 2, 16, 16, 0, 0", "Frame 02: 20, 2, 8, 16, 2, 0" });
            SpriteAnimation.SetPath(dir, dir);
            return dir;
        }

        /// <summary>
        /// Draws the walk animation in the given direction on a white canvas. It then samples one
        /// pixel inside each quadrant of the 16x16 first frame placed at (10, 20).
        /// Nearest-neighbour interpolation keeps the sampled colours unblended.
        /// </summary>
        static Color[] Corners(Hero hero, int direction)
        {
            hero.SetAnimation("walk", direction);
            var canvas = new Bitmap(60, 60);
            using (var g = Graphics.FromImage(canvas))
            {
                g.Clear(Color.White);
                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                hero.Draw(g);
            }
            return new[] { canvas.GetPixel(10, 20), canvas.GetPixel(25, 20), canvas.GetPixel(10, 35), canvas.GetPixel(25, 35) };
        }

        [Fact]
        public void E10_SpriteDrawsFramesInFourDirections()
        {
            Sheet();
            var hero = new Hero();
            Color r = Color.Red, b = Color.Blue, y = Color.Yellow, l = Color.Lime;
            // The swapped quadrant colours show the four directions: 1 draws the frame as stored,
            // -1 mirrors it left to right, -2 flips it top to bottom, and 2 does both.
            Assert.Equal(new[] { r, b, y, l }.Select(c => c.ToArgb()), Corners(hero, 1).Select(c => c.ToArgb()));
            Assert.Equal(new[] { b, r, l, y }.Select(c => c.ToArgb()), Corners(hero, -1).Select(c => c.ToArgb()));
            Assert.Equal(new[] { y, l, r, b }.Select(c => c.ToArgb()), Corners(hero, -2).Select(c => c.ToArgb()));
            Assert.Equal(new[] { l, y, b, r }.Select(c => c.ToArgb()), Corners(hero, 2).Select(c => c.ToArgb()));
        }
    
        [Fact]
        public void E10_SpriteAnimationStepsBoundsActionsAndSave()
        {
            string dir = Sheet();
            var hero = new Hero();
            Assert.Equal("hero idle fast", hero.GetSpriteType() + " " + hero.GetAction() + " " + hero.ActionParameters);
            hero.SetAction("walk");
            Assert.Equal("walk", hero.GetAction());
            hero.ClearAction();
            Assert.Equal("", hero.GetAction());

            // SetAnimation alone does not start the run: Handle right after it leaves
            // IsAnimationRunning false until ResetAnimation is called. With the third argument
            // true, the frames go 0, 1 and back to 0, and the animation keeps running.
            hero.SetAnimation("walk", 1, true);
            hero.Handle();
            Assert.False(hero.IsAnimationRunning());
            hero.ResetAnimation();
            hero.Handle();
            Assert.Equal(0, hero.GetFrameId());
            hero.Handle();
            Assert.Equal(1, hero.GetFrameId());
            // Facing direction 1, frame 1 sits at the sprite's x plus its offset, 10 + 2 = 12,
            // with the sheet's width 8 and height 16.
            Assert.Equal(new Rectangle(12, 20, 8, 16), hero.GetCurrentFrameBounds());
            hero.Handle();
            hero.Handle();
            Assert.Equal(0, hero.GetFrameId());
            Assert.True(hero.IsAnimationRunning());

            // With the third argument false, six steps stop on the last frame and the animation
            // reports itself stopped.
            hero.SetAnimation("walk", -1, false);
            hero.ResetAnimation();
            for (int i = 0; i < 6; i++) hero.Handle();
            Assert.Equal(1, hero.GetFrameId());
            Assert.False(hero.IsAnimationRunning());
            // The mirrored x matches x + 16 − width − offset, so the narrow frame aligns to the
            // right inside the 16-pixel first frame: 10 + (16 − 8 − 2) = 16.
            Assert.Equal(new Rectangle(16, 20, 8, 16), hero.GetCurrentFrameBounds());
            // Here zoom 2 is passed directly, so the size doubles to 16x32. The same rule gives 10
            // + (16 − 8 − 2) × 2 = 22 mirrored, while direction 1 gives 10 + 2 × 2 = 14.
            Assert.Equal(new Rectangle(22, 20, 16, 32), hero.Animation.GetCurrentFrameBounds(10, 20, "walk", 1, 2, -1));
            Assert.Equal(new Rectangle(14, 20, 16, 32), hero.Animation.GetCurrentFrameBounds(10, 20, "walk", 1, 2, 1));
            // The centre is the middle of the mirrored bounds: (16 + 8 / 2, 20 + 16 / 2) = (20,
            // 28).
            Assert.Equal(new Point(20, 28), hero.GetCenter());

            // The copy is saved and reloaded by bare file name, and the file then turns up in the
            // SetPath folder. The round trip must keep the name, speed, direction, frames, offsets
            // and sheet line.
            hero.Animation.SaveSequenceData("AS_copy.txt");
            var copy = new SpriteAnimation();
            copy.LoadSequenceData("AS_copy.txt");
            AnimationSequence walk = copy.Sequence["walk"];
            Assert.Equal("walk 2 1", walk.Name + " " + walk.Speed + " " + walk.Direction);
            Assert.Equal(hero.Animation.Sequence["walk"].Frame, walk.Frame);
            Assert.Equal(hero.Animation.Sequence["walk"].Offset, walk.Offset);
            Assert.Contains("SpriteSheetBitmapName: sheet.png", File.ReadAllText(dir + "AS_copy.txt"));
        }

        [Fact]
        public void E11_ChainsPendulumsAndWebsLinkTheirOwnNodes()
        {
            var system = new SpringSystem2D(new Rectangle(0, 0, 400, 400));
            // Each three-node chain adds two springs, so the first chain holds nodes 0–2 and
            // springs 0–1, and the second holds nodes 3–5 and springs 2–3. With both end flags
            // true, both ends of the second chain get M of -1.
            system.AddChain(100, 10, 3, 20, true, false);
            system.AddChain(200, 10, 3, 20, true, true);
            Assert.Equal(-1, system.Nodes[3].M);
            Assert.Equal(-1, system.Nodes[5].M);
            Assert.Same(system.Nodes[3], system.Springs[2].Node1);
            Assert.Same(system.Nodes[5], system.Springs[3].Node2);
            // The Y web's nodes start at index 6 and its springs at index 4, and every one of its
            // springs ends at node 9.
            system.AddWebY(300, 200, 30);
            Assert.All(system.Springs.Skip(4), sp => Assert.Same(system.Nodes[9], sp.Node2));
            Assert.Same(system.Nodes[6], system.Springs[4].Node1);
            system.AddWebBridge(200, 300, 50);
            Assert.Same(system.Nodes[10], system.Springs.Last().Node1);
            Assert.Same(system.Nodes[11], system.Springs.Last().Node2);
            system.AddPendulum(50, 50, -1, 50, 90, 1);
            Assert.Equal(14, system.Nodes.Count);
        }

        [Fact]
        public void E11_UpdatePullsSpringsKeepsAnchorsAndBouncesOffTheFrame()
        {
            var system = new SpringSystem2D(new Rectangle(0, 0, 400, 100));
            // After 50 steps the -1 anchor's P stays exactly at (200, 10), while the bob's P.Y
            // drops below its starting 60.
            system.AddPendulum(200, 10, -1, 200, 60, 1);
            Node2D anchor = system.Nodes[0], bob = system.Nodes[1];
            for (int i = 0; i < 50; i++) system.Update();
            Assert.Equal(new[] { 200.0, 10.0 }, new[] { anchor.P.X, anchor.P.Y });
            Assert.True(bob.P.Y < 60);

            var falling = new SpringSystem2D(new Rectangle(0, 0, 400, 100));
            // A node one unit above the bottom of a 100-high frame, with V.Y of 5, is expected to
            // end at P.Y exactly 100 with V.Y reversed.
            falling.Nodes.Add(new Node2D(50, 99, 1));
            falling.Nodes[0].V.Y = 5;
            falling.Update();
            Assert.Equal(100, falling.Nodes[0].P.Y);
            Assert.True(falling.Nodes[0].V.Y < 0);
        }

        [Fact]
        public void E11_StringStaysSlackWhileShorterThanRest()
        {
            var a = new Node2D(0, 0, 1);
            var b = new Node2D(5, 0, 1);
            // The nodes are 5 apart, less than the last argument 20. With the fifth argument true,
            // a.A.X stays 0 while slack; with false, a.A.X goes negative and b.A.X positive.
            var slack = new Spring2D(a, b, -10, 0.1, true, 20);
            slack.Update();
            Assert.Equal(0, a.A.X);
            var spring = new Spring2D(a, b, -10, 0.1, false, 20);
            spring.Update();
            Assert.True(a.A.X < 0);
            Assert.True(b.A.X > 0);
            // The expected relative rest of 4 is the last argument over the current distance: 20 /
            // 5.
            Assert.Equal(4, new Spring2D(a, b, 10, 0.1, true, 20).GetRelativeRest());
        }

        [Fact]
        public void E11_SelectSplitRemoveCutRenderAndCopy()
        {
            var system = new SpringSystem2D(new Rectangle(0, 0, 200, 200));
            // Spacing 60 from (100, 20) puts nodes 0 and 1 at Y 20 and 80. So (103, 84) lies 5
            // pixels from node 1, while (150, 84) is far from every node, and that failed
            // selection also clears SelectedNode.
            system.AddChain(100, 20, 3, 60, true, true);
            Assert.True(system.TrySelectNode(new Point(103, 84)));
            Assert.Same(system.Nodes[1], system.SelectedNode);
            Assert.False(system.TrySelectNode(new Point(150, 84)));
            Assert.Null(system.SelectedNode);
            Assert.True(system.TrySelectSpring(new Point(106, 50)));
            Assert.Same(system.Springs[0], system.SelectedSpring);

            Spring2D old = system.Springs[0];
            // Splitting spring 0 near (108, 50) puts the new node at the spring's midpoint (100,
            // 50) and removes the old spring. The two halves come back through out parameters, and
            // a point far from every spring returns null.
            Node2D middle = system.TrySplitSpring(new Point(108, 50), 2, out Spring2D s1, out Spring2D s2);
            Assert.Equal(new Point(100, 50), middle.P.AsPoint());
            Assert.DoesNotContain(old, system.Springs);
            Assert.Equal(30 / 4.0, s1.D, 9);
            Assert.Same(middle, s2.Node2);
            Assert.Null(system.TrySplitSpring(new Point(190, 190), 2, out s1, out s2));

            system.RNM = RNMType.Color;
            system.TrySelectNode(new Point(100, 80));
            // Copy creates new node objects at the same positions, maps the selection to the
            // copy's node at the same index, and links the springs to the copy's nodes. The split
            // node, appended last, is node 3.
            SpringSystem2D copy = system.Copy();
            Assert.Equal(system.Nodes.Select(n => n.P.AsPoint()), copy.Nodes.Select(n => n.P.AsPoint()));
            Assert.NotSame(system.Nodes[0], copy.Nodes[0]);
            Assert.Same(copy.Nodes[1], copy.SelectedNode);
            Assert.Same(copy.Nodes[3], copy.Springs.Last().Node2);

            var bmp = new Bitmap(200, 200);
            using (var g = Graphics.FromImage(bmp)) system.Render(g);
            // In Color mode node 0 is drawn green, and a pixel away from every node and spring
            // must be white. A new Bitmap starts transparent, so Render paints the background too.
            Assert.Equal(Color.Green.ToArgb(), bmp.GetPixel(100, 20).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(0, 100).ToArgb());

            // Cutting removes the spring ending at the selected node 1 and clears the selection.
            // RemoveNode then drops the split node and every spring touching it, leaving three
            // nodes.
            system.CutSpringBeforeSelectedNode();
            Assert.Null(system.SelectedNode);
            Assert.DoesNotContain(system.Springs, sp => sp.Node2 == system.Nodes[1]);
            system.RemoveNode(middle);
            Assert.DoesNotContain(system.Springs, sp => sp.Node1 == middle || sp.Node2 == middle);
            Assert.Equal(3, system.Nodes.Count);
        }

        [Fact]
        public void E11_CoincidentNodesAndUnmatchedCut()
        {
            var system = new SpringSystem2D(new Rectangle(0, 0, 200, 200));
            system.AddChain(100, 20, 3, 60, true, false);
            // Splitting into one part at node 1's own position puts a new node on top of an
            // existing one. Copying must keep the node count, and 20 steps must leave no NaN in P.
            Node2D split = system.TrySplitSpring(new Point(100, 80), 1, out _, out _);
            Assert.Equal(system.Nodes[1].P.AsPoint(), split.P.AsPoint());
            SpringSystem2D copy = system.Copy();
            Assert.Equal(system.Nodes.Count, copy.Nodes.Count);
            for (int i = 0; i < 20; i++) system.Update();
            Assert.False(double.IsNaN(split.P.X + split.P.Y + system.Nodes[2].P.Y));

            int springs = system.Springs.Count;
            // Node 0 has no spring ending at it, so cutting before it leaves the spring count
            // unchanged.
            system.TrySelectNode(new Point(100, 20));
            system.CutSpringBeforeSelectedNode();
            Assert.Equal(springs, system.Springs.Count);
        }
    }
}
