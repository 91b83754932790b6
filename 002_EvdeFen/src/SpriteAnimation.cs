/*
 * Reads an animation description made of "name: value" lines into named sequences of frame
 * rectangles and per-frame offsets, then draws single frames from a sprite-sheet bitmap. SetPath
 * must run before any load or save, because every file name is appended straight to one of the two
 * static folder paths. Load reads the sequence file first to learn BitmapName, then loads that
 * sheet and builds three flipped copies. DrawFrame picks a copy by direction, mirrors the source
 * rectangle into it, and places the frame with GetCurrentFrameBounds, so the drawn rectangle and
 * the reported rectangle always agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace EvdeFen
{
    public class SpriteAnimation
    {
        public static string GamePrefix;

        public Bitmap Bitmap;
        /// <summary>
        /// Each of these flipped copies is decoded from the same file with the same transparent
        /// color, so a frame rectangle maps to the same pixels in every copy once it is mirrored.
        /// </summary>
        public Bitmap BitmapHorFlipped;
        public Bitmap BitmapVerFlipped;
        public Bitmap BitmapHorVerFlipped;
        private String BitmapName;
        /// <summary>
        /// Keyed by sequence name; while loading, each Frame line is attached to the sequence
        /// returned by Keys.Last(), so frame lines belong to the AnimationSequence line above them.
        /// </summary>
        public Dictionary<String, AnimationSequence> Sequence;

        /// <summary>
        /// Both paths are joined to file names by plain concatenation, so each must already end
        /// with a directory separator.
        /// </summary>
        private static string PathSpriteSheets;
        private static string PathAnimationSequences;


        public static void SetPath(string pathSpriteSheets, string pathAnimationSequences)
        {
            PathSpriteSheets = pathSpriteSheets;
            PathAnimationSequences = pathAnimationSequences;
        }

        /// <summary>
        /// Set from the file's Zoom line and written back by SaveSequenceData; the drawing methods
        /// take their own zoom argument and do not read this field.
        /// </summary>
        public int Zoom = 1;
       
        public SpriteAnimation()
        {
            Sequence = new Dictionary<String, AnimationSequence>();
        }

        public void LoadSequenceData(String filename)
        {
            // Replaces the dictionary, so sequences from an earlier load are dropped rather than
            // merged.
            Sequence = new Dictionary<String, AnimationSequence>();
            StreamReader sr = new StreamReader(PathAnimationSequences + filename);
            String line;
            
            // The reader is closed even when a line fails to parse.
            try
            {
                while ((line = sr.ReadLine()) != null)
                {
                    // Blank lines and lines starting with '#' are skipped; every other line must
                    // contain a colon, or segmentedLine[1] throws IndexOutOfRangeException.
                    if (line.Length > 0 && line.Substring(0, 1) != "#")
                    {
                        // Only the text between the first and second colon becomes the value; "Frame
                        // 01: 0, 0, 32, 48, 2, 0" gives the name "Frame 01" and six comma-separated
                        // values.
                        String[] segmentedLine = line.Split(':');
                        String variableName = segmentedLine[0].Trim();
                        String variableValue = segmentedLine[1].Trim();
                        String[] values = variableValue.Split(',');

                        if (variableName == "SpriteSheetBitmapName")
                        {
                            BitmapName = variableValue;
                        }

                        if (variableName == "Zoom")
                        {
                            Zoom = Utils.GetInt(variableValue);
                        }

                        if (variableName == "AnimationSequence")
                        {
                            // "walk, 5, 1" makes sequence "walk" with Speed 5 and Direction 1; a
                            // repeated name replaces the earlier sequence together with its frames.
                            Sequence[values[0].Trim()] = new AnimationSequence()
                            {
                                Name = values[0].Trim(),
                                Speed = Utils.GetInt(values[1].Trim()),
                                Direction = Utils.GetInt(values[2].Trim()),
                                Frame = new List<Rectangle>(),
                                Offset = new List<Point>()
                            };
                        }

                        // The number after "Frame" is ignored, and line order alone sets the frame
                        // index; a Frame line before any AnimationSequence line throws, because Last()
                        // on empty keys fails.
                        if (variableName.StartsWith("Frame"))
                        {
                            // Values 0 to 3 are the source rectangle (left, top, width, height) on the
                            // sheet, and values 4 and 5 are the drawing offset kept at the same index
                            // in Offset.
                            Sequence[Sequence.Keys.Last()].Frame.Add(new Rectangle(Utils.GetInt(values[0].Trim()),
                                                                                    Utils.GetInt(values[1].Trim()),
                                                                                    Utils.GetInt(values[2].Trim()),
                                                                                    Utils.GetInt(values[3].Trim())));
                            Sequence[Sequence.Keys.Last()].Offset.Add(new Point(Utils.GetInt(values[4].Trim()),
                                                                                    Utils.GetInt(values[5].Trim())));
                        }
                    }
                }//wend
            }
            finally
            {
                sr.Close();
            }
        }//end function loadsequencedata

        /// <summary>
        /// Writes the same format LoadSequenceData reads, so a save followed by a load rebuilds the
        /// same sequences, zoom and bitmap name.
        /// </summary>
        public void SaveSequenceData(String filename)
        {
            StreamWriter sw = new StreamWriter(PathAnimationSequences + filename);

            sw.WriteLine("# Animation Sequence File #");
            sw.WriteLine("");
            sw.WriteLine("SpriteSheetBitmapName: " + BitmapName);
            sw.WriteLine("");

            sw.WriteLine("Zoom: " + Zoom);
            sw.WriteLine("");

            foreach (String sequenceName in Sequence.Keys)
            {
                AnimationSequence sequence = Sequence[sequenceName];
                sw.WriteLine("AnimationSequence: " + sequence.Name + ", " + sequence.Speed + ", " + sequence.Direction);
                for (int a = 0; a < sequence.Frame.Count; a++)
                {
                    // Frame numbers are written as two digits ("Frame 01"); the loader ignores
                    // them. Frame and Offset must be the same length, or Offset[a] throws.
                    sw.WriteLine("Frame " + (a + 1).ToString("00") + ": " + sequence.Frame[a].Left + ", " + sequence.Frame[a].Top +
                                    ", " + sequence.Frame[a].Width + ", " + sequence.Frame[a].Height + ", " + sequence.Offset[a].X + 
                                    ", " + sequence.Offset[a].Y);
                }
                sw.WriteLine("");
            }
            
            sw.Close();
        }//end savesequence

        public void LoadSpriteSheetBitmap(String filename)
        {
            // Remembered so that SaveSequenceData writes the sheet name back.
            BitmapName = filename;
            // A reload releases the previous sheet and its flipped copies first.
            Bitmap?.Dispose();
            BitmapHorFlipped?.Dispose();
            BitmapVerFlipped?.Dispose();
            BitmapHorVerFlipped?.Dispose();
            Bitmap = new Bitmap(PathSpriteSheets + filename);
            // The color at pixel (1,1) becomes transparent everywhere, so the sheet must be at
            // least 2×2 and its background must match that pixel.
            Color transparentColor = Bitmap.GetPixel(1, 1);
            Bitmap.MakeTransparent(transparentColor);

            BitmapHorFlipped = new Bitmap(PathSpriteSheets + filename);
            // The transparent color is taken before flipping, so all four copies share the key
            // color of the unflipped pixel (1,1). Each copy is made transparent after its flip,
            // since libgdiplus (Mono) leaves a bitmap unflipped once MakeTransparent has run.
            BitmapHorFlipped.RotateFlip(RotateFlipType.RotateNoneFlipX);
            BitmapHorFlipped.MakeTransparent(transparentColor);

            BitmapVerFlipped = new Bitmap(PathSpriteSheets + filename);
            // Rotate180FlipX is the same as a vertical flip.
            BitmapVerFlipped.RotateFlip(RotateFlipType.Rotate180FlipX);
            BitmapVerFlipped.MakeTransparent(transparentColor);

            BitmapHorVerFlipped = new Bitmap(PathSpriteSheets + filename);
            // A 180° rotation equals flipping both horizontally and vertically.
            BitmapHorVerFlipped.RotateFlip(RotateFlipType.Rotate180FlipNone);
            BitmapHorVerFlipped.MakeTransparent(transparentColor);
        }

        /// <summary>
        /// The order is required: the sequence file supplies BitmapName, which the bitmap load then
        /// uses.
        /// </summary>
        public void Load(String filename)
        {
            LoadSequenceData(filename);
            LoadSpriteSheetBitmap(BitmapName);
        }

        public void DrawSpriteSheet(Graphics g, int x, int y, float zoom)
        {
            // Draws the whole unflipped sheet scaled by the given zoom, independent of the Zoom
            // field.
            g.DrawImage(Bitmap, x, y, (Bitmap.Size.Width*zoom), (Bitmap.Size.Height*zoom));
        }



        public void DrawFrame(Graphics g, int x, int y, String sequenceName, int frameId,
                                float zoom, int dir, bool drawBounds)
        {
            // A negative frame index draws nothing; an index past the end of the sequence throws.
            if (frameId < 0) return;

            // Frame rectangles are stored in unflipped sheet coordinates, so for flipped
            // directions the source rectangle is mirrored into the flipped copy below.
            Rectangle frameBounds = Sequence[sequenceName].Frame[frameId];
            Rectangle srcBounds;
            if (dir == 1) // right
            {
                srcBounds = new Rectangle(frameBounds.Left,
                                            frameBounds.Top,
                                            frameBounds.Width,
                                            frameBounds.Height);
            }
            else if (dir == -1) // left
            {
                // For a 256-pixel-wide sheet and a frame with Left 32 and Width 32, this gives 256
                // - 32 - 32 = 192 as the left edge in the mirrored copy.
                srcBounds = new Rectangle(Bitmap.Size.Width - frameBounds.Left - frameBounds.Width,
                                            frameBounds.Top,
                                            frameBounds.Width,
                                            frameBounds.Height);
            }
            else if (dir == -2) // up
            {
                srcBounds = new Rectangle(frameBounds.Left,
                                            Bitmap.Size.Height - frameBounds.Top - frameBounds.Height,
                                            frameBounds.Width,
                                            frameBounds.Height);
            }
            else // down
            {
                // Any dir other than 1, -1 or -2 falls here and uses the copy flipped on both
                // axes.
                srcBounds = new Rectangle(Bitmap.Size.Width - frameBounds.Left - frameBounds.Width,
                                            Bitmap.Size.Height - frameBounds.Top - frameBounds.Height,
                                            frameBounds.Width,
                                            frameBounds.Height);
            }
            
                
            // The destination comes from the shared bounds method, so callers that query
            // GetCurrentFrameBounds get exactly the rectangle drawn here.
            Rectangle destBounds = GetCurrentFrameBounds(x, y,sequenceName,frameId,zoom,dir);

            g.DrawImage(  dir==1? Bitmap : (dir==-1? BitmapHorFlipped : (dir==-2? BitmapVerFlipped : BitmapHorVerFlipped)), 
                            destBounds,
                            srcBounds,
                            GraphicsUnit.Pixel);
            // When drawBounds is set, the destination rectangle is outlined in light blue on top
            // of the frame.
            if (drawBounds) g.DrawRectangle(Pens.LightBlue, destBounds);
        }

        /// <summary>
        /// Requires the sequence to have a frame 0, because its width and offset anchor the
        /// mirrored position. The y position is always y + offset.Y·zoom, and the float results are
        /// truncated toward zero by the int casts.
        /// </summary>
        public Rectangle GetCurrentFrameBounds(int x, int y, String sequenceName, int frameId, float zoom, int dir)
        {
            Rectangle frameBounds = Sequence[sequenceName].Frame[frameId];
            // Frame 0's width plus its x offset is the reference width that every frame is
            // mirrored against when the direction is not 1.
            int f1w = Sequence[sequenceName].Frame[0].Width + Sequence[sequenceName].Offset[0].X;
            Point p = Sequence[sequenceName].Offset[frameId];


            Rectangle destBounds;
            if (dir == 1)
            {
                destBounds = new Rectangle((int)(x + p.X * zoom),
                                            (int)(y + p.Y * zoom),
                                            (int)(frameBounds.Width * zoom),
                                            (int)(frameBounds.Height * zoom));
            }
            else
            {
                // Every dir other than 1, including -2, is mirrored horizontally. With frame 0
                // width 32 and offset 0 (f1w 32), a frame of width 40 with offset.X 4, zoom 2 and
                // x 100 gets left 100 - (4 + 8)·2 = 76 and width 80.
                destBounds = new Rectangle((int)(x - (p.X + (frameBounds.Width - f1w))*zoom),
                                            (int)(y + p.Y * zoom),
                                            (int)(frameBounds.Width * zoom),
                                            (int)(frameBounds.Height * zoom));

            }
            return destBounds;
            
        }//end GetCurrentFrameBounds

    }//end class SpriteAnimation
}
