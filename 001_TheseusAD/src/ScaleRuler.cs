/*
 * Draws a centimetre ruler and a background grid over the web view with GDI+. Render and
 * RenderGrid first set the shared pixels-per-centimetre value D_1CM from the web's reality scale
 * times its 25cm-to-1000-pixel factor, then size everything through CM. RenderInScaledWorld
 * instead works in raw web points from the reality scale and leaves D_1CM alone. Each method
 * shifts g by an offset, draws, and shifts back by the same amount, so later drawing on g is not
 * displaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;


namespace TheseusAD
{
    /// <summary>
    /// Class used to draw the ruler in the simulation.
    /// </summary>
    public class ScaleRuler
    {
		/// <summary>
		/// Reference to 1cm
		/// </summary>
        private static double D_1CM;
        
		/// <summary>
		/// Centimeter to Pixel conversion.
		/// </summary>
        public static int CM(double v)
        {
            // Rounds to whole pixels; e.g. with D_1CM = 40, CM(0.6) = 24. Before Render or
            // RenderGrid has run, D_1CM is still 0 and every result is 0.
            return (int)Math.Round(v * D_1CM);
        }
        
        /// <summary>
        /// Polygon vertices for the grid, built on the first RenderGrid call from that call's D_1CM
        /// and reused as they are on every later call.
        /// </summary>
        private static Point[] GridPoints = null;

		/// <summary>
		/// Renders the grid.
		/// </summary>
		/// <param name="g">The graphics component where to render.</param>
		/// <param name="web">The web to render.</param>
        public static void RenderGrid(System.Drawing.Graphics g, Web web)
        {
            Scale realityScale = web.RealityScale;
            double factor = web.GetScale_25cm_1000pixels();
            
            // D_1CM is static and shared with Render, so it must be set here before CM is used
            // below.
            D_1CM = realityScale.CM2WebPoints(1.0) * factor;

            int xOff = CM(0.6);
            int yOff = CM(0.2);
            g.TranslateTransform(xOff, yOff);
            
            Pen pen = new Pen(Color.Gray, 0.1f);
            
            if (GridPoints == null)
            {
                // Builds one polygon that zigzags: for every second centimetre it runs down one
                // column edge, across one centimetre along the bottom, and back up, so each pass
                // yields two lines one centimetre apart. With D_1CM = 40 and x = -5 the points are
                // (-200,-100), (-200,2000), (-160,2000), (-160,-100); the pass at x = -3 starts at
                // -120, so a top edge joins them. Lines span -5 to 50 cm.
                List<Point> points = new List<Point>();

                for (int x = -5; x < 50; x += 2)
                {
                    int tval = (int)Math.Round(D_1CM * x);
                    points.Add(new Point(tval, -100));
                    points.Add(new Point(tval, 2000));
                    
                    points.Add(new Point(tval + (int)Math.Round(D_1CM), 2000));
                    points.Add(new Point(tval + (int)Math.Round(D_1CM), -100));
                }

                // The same zigzag for the horizontal lines, continuing the same point list.
                for (int y = -5; y < 50; y += 2)
                {
                    int tval = (int)Math.Round(D_1CM * (y));
                    points.Add(new Point(-100, tval));
                    points.Add(new Point(2000, tval));

                    points.Add(new Point(2000, tval + (int)Math.Round(D_1CM)));
                    points.Add(new Point(-100, tval + (int)Math.Round(D_1CM)));
                }
                GridPoints = points.ToArray();
            }
            // DrawPolygon also adds a closing edge from the last point back to the first.
            g.DrawPolygon(pen, GridPoints);
            pen.Dispose();

            g.TranslateTransform(-xOff, -yOff);
        }

        /// <summary>
        /// Renders the ruler.
        /// </summary>
        /// <param name="g">The graphics object where to render.</param>
        /// <param name="web">The web to be rendered.</param>
        public static void Render(System.Drawing.Graphics g, Web web)
        {
            Scale realityScale = web.RealityScale;
            double factor = web.GetScale_25cm_1000pixels();
            D_1CM = realityScale.CM2WebPoints(1.0) * factor;

            int RulerHeight = CM(0.4);
            int MarkingHeight = CM(0.2);
            int SecondaryMarkingHeight = CM(0.1);


            StringFormat txtFormat = new StringFormat();
            txtFormat.LineAlignment = StringAlignment.Center;
            txtFormat.Alignment = StringAlignment.Center;

            int xOff = CM(0.6);
            int yOff = CM(0.2);

            // Backdrop sized to the 10 cm scale plus the margin on both sides, and high enough for
            // the ruler, labels and margins.
            Rectangle rect = new Rectangle(0, 0, xOff + CM(10.0) + xOff, yOff + RulerHeight + CM(0.2) + yOff);

            using (var brush = new SolidBrush(Color.FromArgb(50, 0, 255, 0))) g.FillRectangle(brush, rect);
            g.DrawRectangle(Pens.DimGray, rect);

            g.TranslateTransform(xOff, yOff);
            g.DrawLine(Pens.White, 0, 0, CM(10.0), 0);
            // Eleven major ticks for 0 to 10 cm; the two end ticks are RulerHeight long, the inner
            // ones MarkingHeight. Labels sit 10 pixels below the longest tick.
            for (int x = 0; x < 11; x++)
            {
                int pos = CM(x);
                g.DrawLine(Pens.White, pos, 0, pos, x == 0 || x == 10 ? RulerHeight : MarkingHeight);
                g.DrawString(
                    x.ToString(),                        // Text
                    TheseusAD.FontLog,                          // Font Type
                    Brushes.White,                              // Brush
                    pos,                                        // X-Pos
                    RulerHeight + 10,                           // Y-Pos
                    txtFormat);
            }
            
            g.DrawString(
                "cm",                                        // Text
                TheseusAD.FontLog,                                  // Font Type
                Brushes.White,                                      // Brush
                CM(10.3),                                           // X-Pos
                CM(0.1),                                            // Y-Pos
                txtFormat);

            // One tick per millimetre; x = 25 lands at CM(2.5).
            for (int x = 0; x < 100; x++)
            {
                int pos = CM(x * 0.1);
                g.DrawLine(Pens.White, pos, 0, pos, SecondaryMarkingHeight);
            }
            txtFormat.Dispose();

            g.TranslateTransform(-xOff, -yOff);
        }

        /// <summary>
        /// Render the scale. The input arguments depend on the context from which it is rendered.
        /// It should be easily portable across classes.
        /// </summary>
        /// <param name="g">Graphics context (e.g. of the web)</param>
        /// <param name="origin">Screen/Canvas position to show</param>
        /// <param name="web">Web object</param>
        public static void RenderInScaledWorld(System.Drawing.Graphics g, System.Drawing.Point origin, Web web)
        {
            Scale RealityScale = web.RealityScale;

            // Sizes come straight from web points through the reality scale, without the display
            // factor or D_1CM used by Render, so this ruler scales with the web it is drawn into.
            int width = (int)Math.Round(RealityScale.CM2WebPoints(10));
            int height = (int)Math.Round(RealityScale.CM2WebPoints(0.4));
            int heightSmall = (int)Math.Round(RealityScale.CM2WebPoints(0.2));
            int heightSecSmall = (int)Math.Round(RealityScale.CM2WebPoints(0.1));

            // Place upper left corner of ruler at the web origin.
            g.TranslateTransform(origin.X, origin.Y);

            g.DrawLine(Pens.White, 0, 0, width, 0);
            double deltaX = RealityScale.CM2WebPoints(1);
            double deltaXsmall = RealityScale.CM2WebPoints(0.1);

            StringFormat txtFormat = new StringFormat();
            txtFormat.LineAlignment = StringAlignment.Center;
            txtFormat.Alignment = StringAlignment.Center;

            // deltaXsmall is truncated to int before multiplying, so the padding is 6 millimetre
            // steps to the left, 2 above, and 50 extra points below for labels. If a millimetre is
            // under one web point, the padding terms become 0.
            Rectangle rect = new Rectangle(-6 * (int)deltaXsmall, -2 * (int)deltaXsmall,
                                            width + 12 * (int)deltaXsmall,
                                            2 * (int)deltaXsmall + height + 50);

            using (var brush = new SolidBrush(Color.FromArgb(50, 0, 0, 255))) g.FillRectangle(brush, rect);
            g.DrawRectangle(Pens.DimGray, rect);
            for (int i = 0; i < 11; i++)
            {
                // Each position is rounded from the unrounded step; with deltaX = 37.8, tick 3
                // lands at 113.
                int pos = (int)Math.Round(deltaX * i);
                g.DrawLine(Pens.White, pos, 0, pos, (i == 0 || i == 10) ? height : heightSmall);

                g.DrawString(
                    i.ToString(),                              // Text
                    TheseusAD.FontMain,                        // Font Type
                    Brushes.White,                              // Brush
                    pos,                                        // X-Pos
                    height + 30,                                // Y-Pos
                    txtFormat);
            }

            // Unit label centred three millimetres past the 10 cm end and one millimetre below the
            // baseline.
            g.DrawString(
                "cm",                                       // Text
                TheseusAD.FontMain,                         // Font Type
                Brushes.White,                              // Brush
                width + 3 * (int)deltaXsmall,               // X-Pos
                (int)deltaXsmall,                           // Y-Pos
                txtFormat);

            for (int i = 0; i < 100; i++)
            {
                int pos = (int)Math.Round(deltaXsmall * i);
                g.DrawLine(Pens.White, pos, 0, pos, heightSecSmall);
            }
            txtFormat.Dispose();
            
            // Go back to origin of the web/main rendering/whatever
            g.TranslateTransform(-origin.X, -origin.Y);

        }
    }
}
