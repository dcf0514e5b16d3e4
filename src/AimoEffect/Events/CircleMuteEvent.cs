/*
 * Animates a red ring that grows and shrinks around a middle point while a mute flag is set, and
 * blends that ring over colors the caller supplies. UpdatePIDs sizes the ring and picks its center
 * from frame geometry. Call sets the mute flag. Each Tick moves the ring along by real elapsed
 * time and reports when the ring has fully collapsed after unmute. GetColorAtPoint tints points
 * inside the current radius. Pause and Resume only decide whether a fully grown ring may start to
 * shrink.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using AimoFX;

namespace AimoEffect.Events
{
    class CircleMuteEvent
    {
        /// <summary>
        /// Base length in milliseconds of one grow or shrink pass. The real pass length is this
        /// divided by fSpeed, so speed 0.6 gives about 1667 ms.
        /// </summary>
        private const float _RING_TTL = 1000;

        private Point _MIDDLE_POINT = new Point(96, 60);
        private readonly int _STEPSIZE = 1;

        /// <summary>
        /// UpdatePIDs recomputes both bounds. While the effect runs, the interpolated ring size
        /// moves between them.
        /// </summary>
        private int _RING_MINIMUM_SIZE = 2;
        private int _RING_MAXIMUM_SIZE;

        private readonly AimoFX.Color eventColor = new Color(1.0f, 0, 0, 1);

        //variables
        private bool mute = false;

        /// <summary>
        /// +1 while the ring grows toward the maximum, -1 while it shrinks toward the minimum.
        /// </summary>
        int direction = 1;

        int iRingSize = 0;
        float fRingSize = 0;

        bool paused = false;
        /// <summary>
        /// Milliseconds spent in the current pass. It is reset to 0 at every direction change so
        /// Sinerp restarts from the new starting bound.
        /// </summary>
        float fPassedTimeTotal = 0;

        System.Threading.Mutex mut = new Mutex();
        DateTime lastTime = DateTime.Now;
        /// <summary>
        /// Makes the next GetDeltaTimeF call return about zero instead of the time since the last
        /// run.
        /// </summary>
        bool firstDeltaTime = true;
        float fSpeed = 0.6f;

        Random rng = new Random();

        public CircleMuteEvent(string[] pids)
        {
            this.UpdatePIDs(pids);
        }

        public void UpdatePIDs(string[] pids)
        {
            AimoFX.Logger.Write(Logger.Level.Info, "CircleMuteEvent.UpdatePIDs({0})", string.Join(",", Array.ConvertAll<string, string>(pids, delegate (string x) { return x.ToString(); })));

            // The ring maximum is 1.5 times the larger side of the actual frame, capped at 48. The
            // minimum is a fifteenth of that but at least 1. A 20 by 10 frame gives 30 and 2; a
            // 100 by 40 frame gives 48 and 3.
            _RING_MAXIMUM_SIZE = (int)(Math.Max(Engine.GetSizeOfActualFrame(pids).Width, Engine.GetSizeOfActualFrame(pids).Height) * 1.5);
            _RING_MAXIMUM_SIZE = Math.Min(_RING_MAXIMUM_SIZE, 48);
            _RING_MINIMUM_SIZE = Math.Max(1, _RING_MAXIMUM_SIZE / 15);

            Console.WriteLine("_RING_MAXIMUM_SIZE: {0}", _RING_MAXIMUM_SIZE);

            Rect actualFrameRect = Engine.GetRectOfActualFrame(pids);

            if (pids.Contains("307A"))
            {
                AimoFX.Logger.Write(Logger.Level.Info, "CircleMuteEvent.pids.Contains(\"307A\")");

                // The center comes from an LED position lookup. If that lookup gives a negative
                // coordinate, the center falls back to the middle of the frame rect.
                _MIDDLE_POINT = Engine.GetLedPoint(35, 12410);

                if(_MIDDLE_POINT.X < 0 || _MIDDLE_POINT.Y < 0)
                    _MIDDLE_POINT = new Point(actualFrameRect.Left + actualFrameRect.Width / 2, actualFrameRect.Top + actualFrameRect.Height / 2);
            }
            else
            {
                _MIDDLE_POINT = new Point(actualFrameRect.Left + actualFrameRect.Width / 2, actualFrameRect.Top + actualFrameRect.Height / 2);

                AimoFX.Logger.Write(Logger.Level.Info, "NOT CircleMuteEvent.GotRectOfActualFrame");

            }
        }

        public void Call(bool mute)
        {
            // Only stores the flag; Tick reacts to it on its next call.
            this.mute = mute;
        }

        public void Pause()
        {
            this.mut.WaitOne();
            this.paused = true;
            this.mut.ReleaseMutex();
        }

        public void Resume()
        {
            this.mut.WaitOne();
            this.paused = false;

            this.mut.ReleaseMutex();
        }

        public void UpdateSpeed(float newSpeed = 0.0f, int direction = 0)
        {
            // A zero newSpeed means a relative change: a positive direction adds 0.05, a negative
            // one subtracts 0.05, and direction 0 leaves the speed as it is. Any nonzero newSpeed
            // replaces the speed outright. For example, 0.6 with direction 1 becomes 0.65.
            if (newSpeed == 0.0f)
            {
                // check if we need to increment our speed
                if (direction > 0)
                {
                    this.fSpeed += 0.05f;
                }

                // check if we need to decrement our speed
                if (direction < 0)
                {
                    this.fSpeed -= 0.05f;
                }
            }
            else
            {
                this.fSpeed = newSpeed;
            }


            // round our speed to 3 decimals
            this.fSpeed = (float)Math.Round(this.fSpeed, 3);
            Console.WriteLine("Speed updated to {0}", this.fSpeed);
        }

        public bool Tick()
        {

            // Reaching the maximum or running out the pass time turns a growing ring to shrinking,
            // unless paused, so a paused ring holds at full size. The new pass gets a random speed
            // from 0.50 to 0.79, because Random.Next excludes 80.
            if(iRingSize >= _RING_MAXIMUM_SIZE || fPassedTimeTotal > _RING_TTL / fSpeed)
            {
                // at the end of out mute, our iRingSize is the _RING_MAXIMUM_SIZE
                // start to decline in size
                if (direction > 0 && !this.paused) 
                {
                    direction *= -1;
                    fPassedTimeTotal = 0;

                    // roll new speed
                    this.fSpeed = rng.Next(50, 80) / 100.0f;
                }
                
            }

            // At the bottom, a shrinking ring turns to growing again only while still muted. This
            // keeps the ring pulsing for as long as mute lasts.
            if(iRingSize <= _RING_MINIMUM_SIZE || fPassedTimeTotal > _RING_TTL / fSpeed)
            {
                // if we made it to the bottom of our roll
                // set the pass to up
                if(direction < 0 && mute) // if we are going down, and we ARE muted, then stop
                {
                    direction *= -1;
                    fPassedTimeTotal = 0;
                }
            }

            // Unmuting while the ring grows turns it around at once so it collapses.
            if(!mute && direction > 0)
            {
                direction *= -1;
                fPassedTimeTotal = 0;
            }
            
            fPassedTimeTotal += GetDeltaTimeF();

            if (direction > 0)
            {
                // Progress is elapsed time over pass length. At speed 0.5 with 500 ms elapsed,
                // this is 500 / 2000 = 0.25 of the way from one bound to the other.
                fRingSize = Mathfx.Sinerp(_RING_MINIMUM_SIZE, _RING_MAXIMUM_SIZE, fPassedTimeTotal / (_RING_TTL / this.fSpeed));
            }
            else
            {
                fRingSize = Mathfx.Sinerp(_RING_MAXIMUM_SIZE, _RING_MINIMUM_SIZE, fPassedTimeTotal / (_RING_TTL / this.fSpeed));
            }

            iRingSize = (int)fRingSize;

            // Completion needs both unmute and a ring at or below the minimum. The reset below
            // leaves the event ready for the next mute, starting at size 0 and growing.
            bool bIsComplete = (!mute && iRingSize <= _RING_MINIMUM_SIZE);

            // are we done with our mute effect
            if (bIsComplete)
            {
                iRingSize = 0;
                fRingSize = 0;
                this.fPassedTimeTotal = 0;
                this.direction = 1;
                this.firstDeltaTime = true;
            }

            return bIsComplete;
        }

        public Color GetColorAtPoint(Point pt, Color effectColorAtPoint)
        {
            return GetColorAtDistance(Ex.DistanceTo(_MIDDLE_POINT, pt), effectColorAtPoint);
        }

        private float GetDeltaTimeF()
        {
            // Resetting lastTime here makes the first measurement after a reset span only this
            // call.
            if (this.firstDeltaTime)
            {
                this.firstDeltaTime = false;
                lastTime = DateTime.Now;
            }

           var fTotal = (float)(DateTime.Now.Subtract(lastTime).TotalMilliseconds);
           lastTime = DateTime.Now;

           return fTotal;
        }

        private Color GetColorAtDistance(double distance, Color effectColorAtPoint)
        {
            // Points farther out than the ring radius keep their color. When iRingSize is 0, no
            // nonnegative distance passes this test, so the divisions below never divide by zero.
            if (distance < this.iRingSize)
            {
                var newFinalColorWAlpha = new Color(eventColor);
                // Both alphas derive from distance / iRingSize clamped to 1. The red event color
                // and the underlying color thus trade weight from the center out to the edge
                // before the result is blended and saturated.
                newFinalColorWAlpha.A = Mathfx.Coserp(1.0f, 0.0f, Math.Min(1.0f, Mathfx.Coserp(0.0f, 1.0f, Math.Min(1.0f, (float)distance / iRingSize))));

                var stagingColor = new Color(effectColorAtPoint);
                stagingColor.A = Mathfx.Coserp(0, 1, Math.Min(1.0f, Mathfx.Coserp(0, 1, Math.Min(1.0f, (float)distance / iRingSize))));

                return Color.BlendByAlpha(newFinalColorWAlpha, stagingColor).Saturate(1.0f, 0.5f);
            }
            else
            {
                return effectColorAtPoint;
            }
        }
    }
}
