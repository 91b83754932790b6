/*
 * Draws a filled circle of radius r centered on a point, filling first and then outlining with a
 * 1-pixel pen so the outline stays on top. For r = 5 at (10,10) the bounding square is
 * (5,5,10,10). The overloads differ only in taking coordinates or a Point.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EvdeFen
{
    public class DrawUtils
    {
        public static void DrawDot(Graphics g, int x, int y, int r, Color frameColor, Color fillColor)
        {
            Rectangle imgcircle
                = new Rectangle(x - r, y - r, 2 * r, 2 * r);
            using (var brush = new SolidBrush(fillColor)) g.FillEllipse(brush, imgcircle);
            using (var pen = new Pen(frameColor, 1f)) g.DrawEllipse(pen, imgcircle);
        }//end function DrawDot

        public static void DrawDot(Graphics g, Point p, int r, Color frameColor, Color fillColor)
        {
            Rectangle imgcircle
                = new Rectangle(p.X - r, p.Y - r, 2 * r, 2 * r);
            using (var brush = new SolidBrush(fillColor)) g.FillEllipse(brush, imgcircle);
            using (var pen = new Pen(frameColor, 1f)) g.DrawEllipse(pen, imgcircle);
        }//end function DrawDot
	}
}
