/*
 * Draws rings that grow and fade at LED positions receiving clicks, blended over the caller's
 * colors. SendClick adds a ring of diameter 0 at the LED's point, or refreshes the timer of a ring
 * already there. Tick grows each ring during the first 100 ms after its last refresh and leaves it
 * unchanged until 500 ms. After that it shrinks the ring and removes it at zero. GetColorAtPoint
 * colors a point by its strongest ring, using the hue opposite the seed color. The mutex guards
 * additions to and removals from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using AimoFX;

namespace AimoEffect.Events
{
    class ClickImpulseEvent
    {
        #region public variables

        private AimoFX.Color eventColor;
        /// <summary>
        /// Diameter change per Tick call, so how fast a ring grows or shrinks follows how often
        /// Tick runs.
        /// </summary>
        private const double _RING_INCREASE = 0.2;
        private const int _TIME_TO_RETREAT = 500; //in milliseconds
        private const int _TIME_TO_GROW = 100; //in milliseconds

        public AimoFX.Color EventColor
        {
            get
            {
                return this.eventColor;
            }
            set
            {
                this.eventColor = value;
            }
        }

        #endregion

        #region private variables

          RingList rings;
        private System.Threading.Mutex mut = new Mutex();

        int ringMaximumSize = 110;

        #endregion

        #region constructor

        public ClickImpulseEvent(string[] pids)
        {
            rings = new RingList();
            var actualFrameSize = Engine.GetSizeOfActualFrame(pids);
            // Ring diameters are capped at the larger side of the actual frame.
            this.ringMaximumSize = (int)(Math.Max(actualFrameSize.Width, actualFrameSize.Height));
        }

        #endregion

        #region click event

        public void SendClick(int ledNum, int pid)
        {
            var pos = Engine.GetLedPoint(ledNum, pid);

            AimoFX.Logger.Write(Logger.Level.Info, "ClickImpulseEvent.SendClick::GetLedPoint({0}, {1}) = {2}", ledNum, pid, pos);

            // Rings are matched by exact position, so repeated clicks on one LED keep a single
            // ring alive instead of stacking rings.
            if (!this.rings.ContainsByPosition(pos))
            {
                this.mut.WaitOne();
                this.rings.Add(new Ring(pos, 0));
                this.mut.ReleaseMutex();
            }
            else
            {
                var ring = this.rings.GetRingByPosition(pos);
                // Ring.Tick updates LastCallTime, which restarts the growth window that Tick
                // checks below.
                ring.Tick();
            }
        }

        #endregion

        #region tick

        public bool Tick()
        {
            // True means no rings remain. Tick also returns true as soon as the last ring is
            // removed.
            if (this.rings.Count <= 0)
            {
                return true;
            }

            for (int i = 0; i < this.rings.Count; i++)
            {
                var ring = this.rings[i];
                var timeAlive = System.DateTime.Now.Subtract(ring.LastCallTime);

                //if it has been alive longer than our time set
                if (timeAlive.TotalMilliseconds > _TIME_TO_RETREAT)
                {
                    // More than 500 ms since the last click means the ring shrinks. Between 100
                    // and 500 ms neither branch runs and the diameter holds.
                    ring.Diameter -= _RING_INCREASE;
                }
                else if (timeAlive.TotalMilliseconds < _TIME_TO_GROW)
                {
                    ring.Diameter += _RING_INCREASE;
                    ring.Diameter = Math.Min(ring.Diameter, this.ringMaximumSize);
                }
            
                if (ring.Diameter <= 0)
                {
                    ring.Diameter = 0;
                    this.mut.WaitOne();
                    this.rings.Remove(ring);
                    this.mut.ReleaseMutex();
                    // Stepping the index back keeps the ring that shifted into slot i from being
                    // skipped.
                    i--;

                    if (this.rings.Count <= 0)
                        return true;
                }
            } 

            return false;
        }

        #endregion

        #region drawing methods

        
        public AimoFX.Color GetColorAtPoint(Point pt, AimoFX.Color effectColorAtPoint, AimoFX.Color seedColor)
        {
            var newSeedColor = (seedColor != null) ? seedColor : new AimoFX.Color(this.EventColor);


            float hueSeed, saturationSeed, brightnessSeed;
            AimoFX.ColorEx.ToHSV(newSeedColor, out hueSeed, out saturationSeed, out brightnessSeed);
            // Rotates the hue half a turn: hue 0.25 becomes (90 + 180) % 360 = 270 degrees, which
            // is 0.75.
            hueSeed = ((360 * hueSeed) + 180) % 360;
            hueSeed = hueSeed / 360;
            
            newSeedColor = Color.FromHSV(hueSeed, saturationSeed, brightnessSeed);

            var highestColorFactor = 0.0f;
            var secondHighestColorFactor = 0.0f;

            for (int i = 0; i < rings.Count; i++)
            {
                var ring = rings[i];

                if (ring != null)
                {

                    // The factor is the cosine of (distance / diameter, clamped to 1) times a
                    // quarter turn. Diameter 10 at distance 5 gives cos(pi/4) ≈ 0.71, and
                    // distances at or beyond the diameter give about 0. Distances below 1 are
                    // raised to 1 first.
                    var minimumColorFactor =
                        (float)
                            Math.Cos(
                                (Math.Min(Math.Max(Ex.DistanceTo(ring.Position, pt), 1) / ring.Diameter, 1)) * (Math.PI / 2));

                    // After the loop, highestColorFactor holds the largest factor over all rings.
                    // It becomes the ring color's alpha, and its complement becomes the alpha of
                    // the underlying color.
                    secondHighestColorFactor = highestColorFactor;
                    highestColorFactor = Math.Max(minimumColorFactor, secondHighestColorFactor);
                   
                }
            }
            
            Color newFinalColorWAlpha = new Color(newSeedColor);
            newFinalColorWAlpha.A = highestColorFactor;

            Color stagingColor = new Color(effectColorAtPoint);
            stagingColor.A = (1 - highestColorFactor);

            return Color.BlendByAlpha(newFinalColorWAlpha, stagingColor).Saturate(0.5f, 0);
        }

        #endregion

    }
}
