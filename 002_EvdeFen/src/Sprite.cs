/*
 * Base class for drawable game objects whose frames come from a SpriteAnimation shared by every
 * sprite of the same type. SetSpriteType loads each type's animation file once into a static cache
 * and points SA at it. Because Init leaves SA null, SetSpriteType must run before any draw, bounds
 * or animation call. Position and the shared offsets feed SA.DrawFrame and
 * SA.GetCurrentFrameBounds. HandleAnimation steps FrameId through the current sequence at its
 * speed and either loops or stops on the last frame. Subclasses supply per-tick behavior in
 * Handle.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;

namespace EvdeFen
{
    public abstract class Sprite
    {
        /// <summary>
        /// These offsets are shared by all sprites and added to X and Y both when drawing and when
        /// measuring frame bounds.
        /// </summary>
        public static int OffsetX = 0;
        public static int OffsetY = 0;

        protected static Dictionary<string, SpriteAnimation> SpriteAnimationDict;
        protected SpriteAnimation SA;
        /// <summary>
        /// Each sprite seeds from TickCount, so sprites created within the same tick get the same
        /// random sequence.
        /// </summary>
        protected System.Random RN = new System.Random(Environment.TickCount);
        public int X;
        public int Y;
        public int Direction = 1;
        protected string Type;
        protected string AnimationKey;
        public bool LoopAnimation; 
        public bool Visible = true;
        protected bool AnimationRunning;
        protected int FrameId;
        protected string Action;
        protected string LastAction;
        public string ActionParameters;
        protected int ActionCounter;
        public bool DoDrawBounds;

        private int SpeedCounter;

        public Sprite()
        {
            Init();
            SpeedCounter = 0;
        }

        public Sprite(int x, int y, int direction, string type, int zoom, string action, string actionParameters)
        {
            Init();

            X = x;
            Y = y;
            Direction = direction;
            SetSpriteType(type, zoom, action, actionParameters);
        }

        public void Init()
        {
            SA = null;
            FrameId = 0;
            Action = null;
            LastAction = Action;
            ActionCounter = 0;
            SpeedCounter = 0;
        }

        public int GetFrameId()
        {
            return FrameId;
        }

        public void SetSpriteType(string type, int zoom, string action, string actionParameters)
        {
            Type = type;
            if (SpriteAnimationDict == null)
            {
                SpriteAnimationDict = new Dictionary<string, SpriteAnimation>();
            }
            // Zoom is applied only when a type is first loaded. Later sprites of that type share
            // the first zoom, and SetZoom changes it for all of them.
            if (!SpriteAnimationDict.ContainsKey(type))
            {
                SpriteAnimationDict[type] = new SpriteAnimation();                
                // The file name is "AS_", then GamePrefix, then the type, then ".txt".
                SpriteAnimationDict[type].Load("AS_" + SpriteAnimation.GamePrefix + type + ".txt");
                SpriteAnimationDict[type].Zoom = zoom;
            }
            SA = SpriteAnimationDict[type];
            SetAction(action);
            ActionParameters = actionParameters;
        }

        public string GetSpriteType()
        {
            return Type;
        }

        /// <summary>
        /// Reloads into the shared SpriteAnimation, so it affects every sprite of this type. This
        /// name is built without GamePrefix.
        /// </summary>
        public void LoadAnimation(string type)
        {
            SA.Load("AS_" + type + ".txt");
        }

        public void SetZoom(int zoom)
        {
            SA.Zoom = zoom;
        }

        /// <summary>
        /// Restarts at frame 0 but leaves AnimationRunning unchanged; ResetAnimation starts
        /// playback.
        /// </summary>
        public void SetAnimation(string animationKey)
        {
            AnimationKey = animationKey;
            FrameId = 0;
        }

        public void SetAnimation(string animationKey, int direction)
        {
            AnimationKey = animationKey;
            FrameId = 0;
            Direction = direction;
        }

        public void SetAnimation(string animationKey, int direction, bool doLoop)
        {
            AnimationKey = animationKey;
            FrameId = 0;
            Direction = direction;
            LoopAnimation = doLoop;
        }

        public virtual void SetAction(string action)
        {
            Action = action;
            ActionCounter = 0;
        }

        public string GetAction()
        {
            return Action;
        }

        /// <summary>
        /// Sets an empty string rather than null and leaves ActionCounter unchanged.
        /// </summary>
        public void ClearAction()
        {
            Action = "";
        }

        public void MoveTo(Point p)
        {
            X = p.X;
            Y = p.Y;
        }

        public void MoveTo(int x, int y)
        {
            X = x;
            Y = y;
        }

        public void MoveBy(int dx, int dy)
        {
            X = X + dx;
            Y = Y + dy;
        }

        public System.Drawing.Point GetCenter()
        {
            Rectangle r = GetCurrentFrameBounds();
            return new System.Drawing.Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
        }

        /// <summary>
        /// Compares centers taken from X, Y and frame size. The shared offsets are left out, and
        /// since both sprites would share them they would cancel anyway.
        /// </summary>
        public double GetDistanceTo(Sprite sprite)
        {
            int x2 = sprite.X + sprite.GetCurrentFrameBounds().Width / 2;
            int y2 = sprite.Y + sprite.GetCurrentFrameBounds().Height / 2;
            int x1 = X + GetCurrentFrameBounds().Width / 2;
            int y1 = Y + GetCurrentFrameBounds().Height / 2;

            double dist = MathUtils.PointDist(x1, y1, x2, y2);
            return dist;
        }

        /// <summary>
        /// Only the horizontal gap between the two centers is measured.
        /// </summary>
        public double GetHorDistanceTo(Sprite sprite)
        {
            int x2 = sprite.X + sprite.GetCurrentFrameBounds().Width / 2;
            int x1 = X + GetCurrentFrameBounds().Width / 2;
            double dist = MathUtils.PointDist(x1, 0, x2, 0);
            return dist;
        }

        /// <summary>
        /// Draws at the given zoom instead of the animation's own.
        /// </summary>
        public virtual void Draw(Graphics g, float floatZoom)
        {
            if (Visible == false)
            {
                return;
            }
            SA.DrawFrame(g, X + OffsetX, Y + OffsetY, AnimationKey, FrameId, floatZoom, Direction, DoDrawBounds);
        }

        public virtual void Draw(Graphics g)
        {
            if (Visible == false)
            {
                return;
            }
            SA.DrawFrame(g, X + OffsetX, Y + OffsetY, AnimationKey, FrameId, SA.Zoom, Direction, DoDrawBounds);
        }

        public Rectangle GetCurrentFrameBounds()
        {
            return SA.GetCurrentFrameBounds(X + OffsetX, Y + OffsetY, AnimationKey, FrameId, SA.Zoom, Direction);
        }

        public void HandleAnimation()
        {
            if (AnimationRunning == false)
            {
                return;
            }

            // When Speed is above -1, the frame advances once every Speed calls. For example, with
            // Speed 3 the counter goes 1 and 2, then on the third call resets and advances. Speed
            // 0 or 1 advances on every call, as does -1.
            if (SA.Sequence[AnimationKey].Speed > -1)
            {
                SpeedCounter++;
                if (SpeedCounter < SA.Sequence[AnimationKey].Speed)
                {
                    return;
                }
                SpeedCounter = 0;
            }

            FrameId++;
            // In a 4-frame sequence FrameId reaches 4. Looping wraps it to 0; otherwise it stays
            // on 3 and the animation stops.
            if (FrameId == SA.Sequence[AnimationKey].Frame.Count)
            {
                //Animation stop
                AnimationRunning = LoopAnimation;
                if (LoopAnimation)
                {
                    FrameId = 0;
                }
                else
                {
                    FrameId--;
                }
            }
        }

        public bool IsAnimationRunning()
        {
            return AnimationRunning;
        }

        public void ResetAnimation()
        {
            FrameId = 0;
            AnimationRunning = true;
        }

        /// <summary>
        /// Called by subclasses' owners once per tick for the sprite's own behavior.
        /// </summary>
        public abstract void Handle();
    }
}
