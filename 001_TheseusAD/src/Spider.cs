using System.Drawing;
using EvdeFen;

namespace TheseusAD
{
	/// <summary>
	/// Model of the spider.
	/// </summary>
    public class Spider
    {
		/// <summary>
		/// Is the spider still active? Cleared when the web is finished.
		/// </summary>
        public bool IsActive;

		/// <summary>
		/// The central nervous system of the model.
		/// </summary>
        public CNS CNS;

		/// <summary>
		/// Reference to the right front leg.
		/// </summary>
        public Leg RightFrontLeg;

		/// <summary>
		/// Reference to the left front leg.
		/// </summary>
        public Leg LeftFrontLeg;

		/// <summary>
		/// Rudimentary gravity sensor.
		/// </summary>
        public GravitySensor GravitySense;

		/// <summary>
		/// Diameter of the spider's prosoma.
		/// </summary>
        public double ProsomaDiameter;

		/// <summary>
		/// World reference.
		/// </summary>
        public World World;

		/// <summary>
		/// Is this spider visible in the 2D world?
		/// </summary>
		public bool IsVisible;


		/// <summary>
		/// Initializes a new instance of the <see cref="TheseusAD.Spider"/> class.
		/// </summary>
		/// <param name="world">World.</param>
        public Spider(World world)
        {
            IsActive = true;
            IsVisible = true;

            this.World = world;

            GravitySense = new GravitySensor(world);

			// StartupFacts must be initialised and adjusted before a Spider is built, because the
			// leg lengths and the orienting posture length come from it.
			RightFrontLeg = new Leg(this, "rightFront", 
					RuleSystem.StartupFacts["legLengthRight"].dValue, 
					RuleSystem.StartupFacts["legOriPostLength"].dValue,
					MathUtils.DegToRad(20), MathUtils.DegToRad(90));

			// The left leg's angles mirror the right leg's: 340 = 360 - 20 degrees and 270 = 360 -
			// 90 degrees.
			LeftFrontLeg = new Leg(this, "leftFront", 
					RuleSystem.StartupFacts["legLengthLeft"].dValue, 
					RuleSystem.StartupFacts["legOriPostLength"].dValue,
					MathUtils.DegToRad(340), MathUtils.DegToRad(270));

			ProsomaDiameter = RuleSystem.StartupFacts["legsProsomaDistance"].dValue;

            // The CNS is built last, because it needs both legs. Orientate must run before any
            // rules, or the orienting and peripheral legs stay null.
            CNS = new CNS(this, RightFrontLeg, LeftFrontLeg);
        }

		/// <summary>
		/// Sets the spider left and right leg controllers to orienting and peripheral leg controllers based on where the web centre is relative to it.
		/// </summary>
        public void Orientate()
        {
            // Any answer other than "right" makes the left leg orienting.
            if (World.GetCentreDirection() == "right")
            {
                CNS.LowCog.OrientingLeg = CNS.LowCog.RightFrontLeg;
                CNS.LowCog.PeriperalLeg = CNS.LowCog.LeftFrontLeg;
            }    
            else
            {
                CNS.LowCog.OrientingLeg = CNS.LowCog.LeftFrontLeg;
                CNS.LowCog.PeriperalLeg = CNS.LowCog.RightFrontLeg;
            }
        }

		/// <summary>
		/// Main run loop of the model.
		/// </summary>
        public void Act()
        {

            TheseusAD.LogLine("\n</white></bold>=========== Spider acting ===========\n");

			// One iteration of reasoning:
            CNS.Think();
        }

		/// <summary>
		/// Rotate robot's body to create a mirrored spiral.
		/// </summary>
        public void TurnAround()
        {
            World.TurnBodyAround();
        }

		/// <summary>
		/// Color of the legs when in the "passive" state.
		/// </summary>
        public static Color PassiveLegColor = Color.SandyBrown;
		/// <summary>
		/// Colors the front leg.
		/// </summary>
        public static Color FrontLegColor = Color.RosyBrown;
		/// <summary>
		/// Colors the body in default (!) mode.
		/// </summary>
        public static Color BodyColor = Color.Brown;

		/// <summary>
		/// Renders a single passive leg.
		/// </summary>
		/// <param name="g">The graphics object where to render.</param>
		/// <param name="pen">The pen used for rendering.</param>
		/// <param name="bodyPos">Body position.</param>
		/// <param name="oppBodyAngle">Opposite body angle.</param>
		/// <param name="legAngle">Leg angle.</param>
		/// <param name="legLength">Leg length.</param>
		public void RenderPassiveLeg(System.Drawing.Graphics g, Pen pen, Point bodyPos, double oppBodyAngle, double legAngle, double legLength)
        {
            Point legPos = MathUtils.TranslatePoint(bodyPos, oppBodyAngle + legAngle, legLength);
            g.DrawLine(pen, bodyPos, legPos);
        }

		/// <summary>
		/// Render all and every <see cref="RenderPassiveLeg"/>.
		/// </summary>
		/// <param name="g">The graphics object where to render.</param>
		/// <param name="bodyPos">Body position.</param>
		/// <param name="bodyAngle">Body angle.</param>
        public void RenderPassiveLegs(System.Drawing.Graphics g, Point bodyPos, double bodyAngle)
        {
            Pen penPassive = new Pen(PassiveLegColor, 8.0f);

            double oppBodyAngle = MathUtils.OppAngle(bodyAngle);

            // These pairs are mirrored at ±30, ±60 and ±110 degrees from the rear direction, with
            // fixed lengths in pixels.
            RenderPassiveLeg(g, penPassive, bodyPos, oppBodyAngle, 0.523599, 160);
            RenderPassiveLeg(g, penPassive, bodyPos, oppBodyAngle, -0.523599, 160);

            RenderPassiveLeg(g, penPassive, bodyPos, oppBodyAngle, 1.0472, 90);
            RenderPassiveLeg(g, penPassive, bodyPos, oppBodyAngle, -1.0472, 90);

            RenderPassiveLeg(g, penPassive, bodyPos, oppBodyAngle, 1.91986, 60);
            RenderPassiveLeg(g, penPassive, bodyPos, oppBodyAngle, -1.91986, 60);
            penPassive.Dispose();
        }

		/// <summary>
		/// Renders a single front leg (with current angle with respect to the oppBodyAngle)
		/// </summary>
		/// <param name="g">The graphics object where to render.</param>
		/// <param name="bodyPos">Body position.</param>
		/// <param name="bodyAngle">Body angle.</param>
		/// <param name="legPos">Leg position.</param>
		public void RenderFrontLeg(System.Drawing.Graphics g, Point bodyPos, double bodyAngle, Point legPos)
        {
            Pen penFront = new Pen(FrontLegColor, 8.0f);

            // This value is overwritten on the next line, so only the direction from the leg to
            // the body is used.
            double oppBodyAngle = MathUtils.OppAngle(bodyAngle + MathUtils.DegToRad(330));
            oppBodyAngle = MathUtils.AngleBetween(legPos, bodyPos);
            // The leg is shortened by half the prosoma diameter, so it ends at the body's edge
            // instead of at its centre.
            double dist = MathUtils.PointDist(legPos, bodyPos) - ProsomaDiameter / 2.0;

            Point direcPos = MathUtils.TranslatePoint(legPos, oppBodyAngle, dist);

            g.DrawLine(penFront, legPos, direcPos);
            penFront.Dispose();
        }

		/// <summary>
		/// Renders a circle with given brush at give position with given radius.
		/// </summary>
        public void RenderCircle(System.Drawing.Graphics g, SolidBrush b, Point p, int radius)
        {
            Rectangle rect = new Rectangle(p.X - radius, p.Y - radius, radius * 2, radius * 2);
            g.FillEllipse(b, rect);
        }

		/// <summary>
		/// Renders the prosoma.
		/// </summary>
		/// <param name="g">The graphics object where to render.</param>
		/// <param name="bodyPos">Body position.</param>
		/// <param name="bodyAngle">Body angle.</param>
        public void RenderProsoma(System.Drawing.Graphics g, Point bodyPos, double bodyAngle)
        {
            SolidBrush b = new SolidBrush(BodyColor);
            double oppBodyAngle = MathUtils.OppAngle(bodyAngle);

            RenderCircle(g, b, bodyPos, 15);
            // The overlapping circles placed along the rear direction form the body shape. The
            // offsets and radii are in fixed pixels and do not scale with ProsomaDiameter.
            RenderCircle(g, b, MathUtils.TranslatePoint(bodyPos, oppBodyAngle, 45), 30);
            RenderCircle(g, b, MathUtils.TranslatePoint(bodyPos, oppBodyAngle, 55), 35);
            RenderCircle(g, b, MathUtils.TranslatePoint(bodyPos, oppBodyAngle, 75), 20);
            RenderCircle(g, b, MathUtils.TranslatePoint(bodyPos, oppBodyAngle, 85), 15);
            RenderCircle(g, b, MathUtils.TranslatePoint(bodyPos, oppBodyAngle, 95), 5);
            b.Dispose();

        }

		/// <summary>
		/// Renders the spider, if it is visible.
		/// </summary>
		/// <param name="g">The graphics object where to render.</param>
		/// <param name="bodyPos">Body position.</param>
		/// <param name="bodyAngle">Body angle.</param>
		/// <param name="leftPos">Left position.</param>
		/// <param name="rightPos">Right position.</param>
		public void Render(System.Drawing.Graphics g, Point bodyPos, double bodyAngle, Point leftPos, Point rightPos)
        {
			if(!IsVisible) return;

			// The drawing order sets the layering: the passive legs first, then the front legs,
			// then the body on top.
			RenderPassiveLegs(g, bodyPos, bodyAngle);

            RenderFrontLeg(g, bodyPos, bodyAngle, leftPos);
            RenderFrontLeg(g, bodyPos, bodyAngle, rightPos);

            RenderProsoma(g, bodyPos, bodyAngle);
        }
    }
}
