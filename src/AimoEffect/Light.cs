/*
 * Moves a single colored light across the LED frame and answers what color each point gets from
 * it. The constructor copies the parent's frame geometry, sets the bounds for random positions,
 * builds a 180-step hue table and aims the first trip at the frame center. MoveLightVivid, called
 * repeatedly, eases the light along a Hermite curve from startPosition to travelPosition by
 * elapsed time, and rolls a new target when the light arrives. MoveBy nudges or rotates the light
 * directly. NextColor walks the hue table, and GetColorAtPoint blends a center hue into a border
 * hue a quarter of the table further on.
 */
using System;
using System.Windows;
using AimoFX;
using System.Threading;
using System.Text;

namespace AimoEffect
{
    public class Light
    {
        private AimoFX.Color centerColor;
        private AimoFX.Color borderColor;

        readonly AimoEffect parent;

        private float fInternalSpeed = 1.0f;

        /// <summary>
        /// Distance at which the center color has fully given way to the border color; the
        /// constructor sets it to 15.
        /// </summary>
        private int radius;

        private Point currentPosition;

        private Point startPosition;

        private Point travelPosition;

        public bool IsMoving { set; get; }

        private Random rng;

        public AimoFX.Color CenterColor
        {
            get
            {
                // The index wraps modulo the table length of 180, so any position maps into the
                // table.
                int positionInAllColors = this.allColorArrayPosition % this.allColors.Length;
                this.centerColor = new Color(this.allColors[positionInAllColors]);
                return centerColor;
            }

            private set
            {
            }
        }

        public AimoFX.Color BorderColor
        {
            get
            {
                // The border hue sits a quarter of the table ahead: 180 / 4 = 45 entries, a 90
                // degree hue shift. Position 150 uses entry (150 + 45) % 180 = 15.
                int positionInAllColors = (this.allColorArrayPosition + this.allColors.Length / 4) % this.allColors.Length;
                borderColor = new Color(this.allColors[positionInAllColors]);
                return borderColor;
            }

            private set
            {
            }
        }

        private DateTime creationTime;

        private DateTime lastCallTime;

        /// <summary>
        /// Milliseconds since the current trip started. Progress along the curve is this value
        /// divided by timeScaling.
        /// </summary>
        private float totalTime = 0;

        private int allColorArrayPosition = 90;

        private int nextColorMultiplier = 1;

        public bool IsTransitioning {
            get
            {
                return isTransitioning;
            }
            set
            {
                isTransitioning = value;
            }
        }

        /// <summary>
        /// Bounds for random start and travel positions. Random.Next treats each max as exclusive.
        /// </summary>
        int minY;
        int minX;

        int maxY;
        int maxX;

        Rect actualFrameRect;
        Size actualFrameSize;
        Size theoreticalFrameSize;

        private StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Diagonal length of the position bounds, used to scale how long a trip takes.
        /// </summary>
        double longestLineInRect;
        double timeScaling = 1;
        /// <summary>
        /// Length of the current trip when it was rolled. MoveLightVivid rolls a new trip when the
        /// remaining distance exceeds it.
        /// </summary>
        double completeDistance = 0;

        readonly int minTravelDistance;
        readonly int maxTravelDistance;

        System.Threading.Mutex mut = new Mutex();

        private Color[] allColors;

        public Light(AimoEffect parent)
        {
            this.parent = parent;
            this.actualFrameRect = parent.actualFrameRect;
            this.actualFrameSize = parent.actualFrameSize;
            this.theoreticalFrameSize = parent.size;

            // Boundaries must be computed before the random start position below, which draws from
            // them.
            this.CalculateBoundaries();

            rng = new Random();
            // Starts at a random table entry from 0 to 178.
            allColorArrayPosition = rng.Next(0, 179);

            this.centerColor = new Color(1, 0, 0, 255);
            this.borderColor = new Color(0, 1, 0, 255);

            this.startPosition = new Point(this.rng.Next(minX, maxX), this.rng.Next(minY, maxY));
            this.currentPosition = this.startPosition;

            this.creationTime = System.DateTime.Now;
            this.lastCallTime = System.DateTime.Now;
            this.radius = 15;

            this.CreateAllColors();

            // Travel distances come from the frame rect: two thirds of the shorter side and the
            // full longer side.
            this.minTravelDistance = (int)(Math.Min(actualFrameRect.Height, actualFrameRect.Width)/1.5);
            this.maxTravelDistance = (int)(Math.Max(actualFrameRect.Height, actualFrameRect.Width));
            // The first trip heads for the frame center.
            this.RollNewTravelLocation(this.minTravelDistance, this.maxTravelDistance, true);
        }

        bool isTransitioning = false;

        int numberofStepsToReachDestination = 0;
        double distanceToTravelEachStep = 0;

        float saturationIncForCurrentColor;

        void RotatePoint(ref Point pt, double angle)
        {
            // The rotation center combines the X of one LED lookup with the Y of another.
            double xrotc = Engine.GetLedPoint(38, 12410).X;
            double yrotc = Engine.GetLedPoint(16, 12410).Y;

            double rad = Math.PI * angle / 180;

            double cosTheta = Math.Cos(rad);
            double negSinTheta = -1.0*Math.Sin(rad);

            double sinTheta = Math.Sin(rad);

            // Rotates pt about (xrotc, yrotc): shift to the center, rotate by the angle, shift
            // back. A point at the center stays where it is.
            double newX = pt.X * cosTheta + pt.Y * negSinTheta + xrotc - cosTheta * xrotc - negSinTheta * yrotc;
            double newY = pt.X * sinTheta + pt.Y * cosTheta + yrotc - sinTheta * xrotc - cosTheta * yrotc;
            pt.X = newX;
            pt.Y = newY;

            Console.WriteLine("Radian Angle: {0}", rad);
        }

        public void MoveBy(int change)
        {
            mut.WaitOne();
            var finalPt = currentPosition;
            mut.ReleaseMutex();

            // Magnitude mod 3 picks the move: change 3 rotates by +15 degrees, -1 steps Y by -1,
            // and 2 steps X by +1. Change 0 also lands in the rotate branch and, not being
            // positive, rotates by -15 degrees. Because 0 goes there, the sign divisions below
            // never divide by zero.
            var action = Math.Abs(change) % 3;  // 0 = rotate, 1 = up/down, 2 = left/right

            if (action == 0)
            {
                var angle = 15;

                if (change > 0)
                {
                    RotatePoint(ref finalPt, angle);
                }
                else
                {
                    RotatePoint(ref finalPt, -angle);
                }
            }
            else if (action == 1)
            {
                finalPt.Y += change / Math.Abs(change);

                // Leaving the frame by more than the radius wraps Y to the other edge of the
                // theoretical frame.
                if (finalPt.Y < 0 - radius)
                {
                    finalPt.Y = this.theoreticalFrameSize.Height;
                }
                else if (finalPt.Y > theoreticalFrameSize.Height + radius)
                {
                    finalPt.Y = 0;
                }
            }
            else if (action == 2)
            {
                finalPt.X += (change) / Math.Abs(change);

                // X wraps around the actual frame width, with a radius margin on both sides.
                if (finalPt.X < 0 - radius)
                {
                    finalPt.X = this.actualFrameSize.Width + radius;
                }
                else if (finalPt.X > actualFrameSize.Width + radius)
                {
                    finalPt.X = 0 - radius;
                }
            }

            Console.ForegroundColor = ConsoleColor.Red;
            Console.ResetColor();


            mut.WaitOne();
            this.currentPosition = finalPt;
            mut.ReleaseMutex();
            
            // Starting a fresh trip from the moved point, with totalTime at 0, keeps
            // MoveLightVivid from recomputing the position along the old curve and undoing the
            // move.
            this.RollNewTravelLocation(this.minTravelDistance, this.maxTravelDistance, false);
       
            totalTime = 0;
            this.lastCallTime = System.DateTime.Now;
        }

        public void MoveLightVivid(float RemoveMeLaterIAmJustHereForCallConsistency)
        {
            var distance = Ex.DistanceTo(currentPosition, travelPosition);

            // A new trip starts when the light is within a tenth of minY or within 1 point of its
            // target, or when it is farther away than the trip's full length.
            if (distance < minY / 10f || distance < 1 || distance > completeDistance)
            {
                this.RollNewTravelLocation(this.minTravelDistance, this.maxTravelDistance);
                distance = Ex.DistanceTo(currentPosition, travelPosition);

                totalTime = 0;
                // Trip time comes from two random bounds. With 1000 and 2000 ms, the per-tick
                // guess is (2000 - 1000) / 14 = 71 by integer division and the final guess is 71 *
                // 28 - 1000 = 988. timeScaling is then 71 * longestLineInRect - 988, so a
                // 200-point diagonal gives 13212 ms.
                int minMillisecondsToMove = rng.Next(1000, 1300);
                int maxMillisecondsToMove = rng.Next(1800, 2200);

                int guessMillisecondsPerTick = ((maxMillisecondsToMove - minMillisecondsToMove) / 14);
                int guessMillisecondsFinal = (guessMillisecondsPerTick * 28) - minMillisecondsToMove;

                this.timeScaling = (guessMillisecondsPerTick * longestLineInRect) - guessMillisecondsFinal;
            }

            // Real elapsed time is accumulated, so the light's speed does not depend on how often
            // this is called.
            float timeElapsed = (float)DateTime.Now.Subtract(this.lastCallTime).TotalMilliseconds;
            totalTime += timeElapsed;

            this.lastCallTime = System.DateTime.Now;


            Vector startVector = Ex.ToVector(this.startPosition);
            Vector endVector = Ex.ToVector(this.travelPosition);

            float progress = (float)(totalTime / timeScaling);

            // Progress is clamped to 1, which holds the light at its target once time runs out,
            // until a later call rolls a new trip.
            Vector currentVector = Mathfx.Hermite(startVector, endVector, Math.Min(1, progress));

            this.currentPosition = Ex.ToPoint(currentVector);
        }

        public AimoFX.Color GetColorAtDistance(double distance)
        {
            // Uses the same quarter-table offset as BorderColor, without touching the cached color
            // fields.
            Color borderColorTemp = this.allColors[(this.allColorArrayPosition + this.allColors.Length / 4) % this.allColors.Length];

            // Indexed without modulo; the constructor and NextColor keep the position within 0 to
            // 179.
            Color newFinalColor = this.allColors[allColorArrayPosition];

            // Blend weight of the center color: 1 at distance 0, cos(pi/4) ≈ 0.71 at half the
            // radius, and 0 at the radius.
            float blendFactor = (float)Math.Max(0, Math.Cos((distance / radius) * (Math.PI / 2)));

            Color newFinalColorWAlpha = new Color(newFinalColor);
            newFinalColorWAlpha.A = blendFactor;

            Color stagingColor = new Color(borderColorTemp);
            stagingColor.A = (1 - blendFactor);

            // saturationIncForCurrentColor stays 0 until the first NextColor call.
            return Color.BlendByAlpha(newFinalColorWAlpha, stagingColor).Saturate(this.saturationIncForCurrentColor, 0);
        }

        public AimoFX.Color GetColorAtPoint(Point pt, Size maxSize)
        {
            var dist = Ex.DistanceTo(this.currentPosition, pt);

            if (dist < 0)
                Console.ReadKey();

            // A point exactly at the light's position gets the plain center color.
            if (dist <= 0)
                return this.CenterColor;

            return GetColorAtDistance(dist);
        }

        private void CreateAllColors()
        {
            allColors = new Color[180];

            float hueSeedStep = 1.0f / 180.0f;

            for (int i = 0; i < allColors.Length; i++)
            {
                // 180 hues spaced 1/180 apart, with full saturation and value 0.5.
                allColors[i] = Color.FromHSV(i * hueSeedStep, 1.0f, 0.5f);
            }
        }

        public void NextColor()
        {
            this.allColorArrayPosition += this.nextColorMultiplier;
            // Wraps back to 0 each time the position reaches a multiple of 180.
            if (this.allColorArrayPosition % this.allColors.Length == 0)
            {
                this.allColorArrayPosition = 0;
            }

            // The saturation factor runs from 1 at the start of the table toward 0.7 at its end;
            // position 90 gives 0.85.
            this.saturationIncForCurrentColor = Mathfx.Lerp(1, 0.7f, ((float)this.allColorArrayPosition / this.allColors.Length));
        }

        private void RollNewTravelLocation(int minimumDistance = 0, int maximumDistance = 300, bool first = false)
        {
            // Every trip begins where the light is now, so consecutive trips join without jumps.
            this.startPosition = this.currentPosition;

            Point newTravelLocation;
          
            if (first)
            {
                // The first target is half the actual frame width and height, measured from the
                // origin.
                newTravelLocation = new Point(actualFrameSize.Width/2, actualFrameSize.Height/2);
            }
            else
            {
                newTravelLocation = new Point(rng.Next(minX, maxX),
                                             rng.Next(minY, maxY));
            }

            var dist = Ex.DistanceTo(this.startPosition, newTravelLocation);
            // Rerolls until the target is at least 1 point away, so every trip has a nonzero
            // length.
            while (dist < 1)
            {
                newTravelLocation = new Point(rng.Next(minX, maxX),
                                             rng.Next(minY, maxY));
                dist = Ex.DistanceTo(this.startPosition, newTravelLocation);
            }

            this.completeDistance = dist;

            this.travelPosition = newTravelLocation;
        }

        public void CalculateBoundaries()
        {
            double heightOverWidth = actualFrameSize.Height / actualFrameSize.Width;
            double widthOverHeight = actualFrameSize.Width / actualFrameSize.Height;

            // The ratio of the two aspect ratios equals the square of long side over short side.
            // Below 10 therefore means the long side is under about 3.16 times the short one.
            if ((Math.Max(heightOverWidth, widthOverHeight) / Math.Min(heightOverWidth, widthOverHeight)) < 10)
            {
                this.minX = (int)actualFrameRect.Left;
                this.maxX = (int)actualFrameRect.Right;
                this.minY = (int)actualFrameRect.Top;
                this.maxY = (int)actualFrameRect.Bottom;
            }
            else if (actualFrameSize.Width > actualFrameSize.Height)
            {
                if (actualFrameSize.Width < theoreticalFrameSize.Height)
                {
                    this.minX = (int)actualFrameRect.Left;
                    this.maxX = (int)actualFrameRect.Right;
                    this.minY = (int)actualFrameRect.Left;
                    this.maxY = (int)actualFrameRect.Right;
                }
                else
                {
                    this.minX = (int)actualFrameRect.Left;
                    this.maxX = (int)actualFrameRect.Right;
                    this.minY = 1;
                    this.maxY = (int)theoreticalFrameSize.Height - 1;
                }
                
            }
            else
            {
                if (actualFrameSize.Height < theoreticalFrameSize.Width)
                {
                    this.minX = (int)actualFrameRect.Top;
                    this.maxX = (int)actualFrameRect.Bottom;
                    this.minY = (int)actualFrameRect.Top;
                    this.maxY = (int)actualFrameRect.Bottom;
                }
                else
                {
                    this.minX = 1;
                    this.maxX = (int)theoreticalFrameSize.Width - 1;
                    this.minY = (int)actualFrameRect.Top;
                    this.maxY = (int)actualFrameRect.Bottom;
                }

            }
            // The bounds in effect afterwards span the full theoretical frame, from 0 to its width
            // and height.
            minX = 0;
            maxX = (int)theoreticalFrameSize.Width;
            minY = 0;
            maxY = (int)theoreticalFrameSize.Height;

            // The vector length gives the diagonal of those bounds; for example, bounds of width 4
            // and height 3 give 5.
            longestLineInRect = new Vector(maxY, maxX).Length;
            Console.WriteLine("Max Distance: {0}", longestLineInRect);
        }

        private Point GetPointOnCircle(Point center, int distance, int angle)
        {
            // The angle is in degrees. The offsets are truncated to whole numbers before being
            // added to the center.
            var radAngle = (Math.PI * angle) / 180; //convert to radian
            var newPoint = new Point(0, 0)
            {
                X = center.X + (int)(distance * Math.Cos(radAngle)),
                Y = center.Y + (int)(distance * Math.Sin(radAngle))
            };

            return newPoint;
        }
    }
}
