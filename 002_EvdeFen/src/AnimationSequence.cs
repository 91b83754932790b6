/*
 * Plain data for one named animation: its frame rectangles, per-frame offsets, speed and
 * direction.
 */
using System.Collections.Generic;
using System.Drawing;

namespace EvdeFen
{
    public class AnimationSequence
    {
        public string Name;
        public int Speed;
        public List<Rectangle> Frame;
        public List<Point> Offset;
        public int Direction;
    }
}
