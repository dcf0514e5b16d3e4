/*
 * Animates one ring around a fixed button point in the frame. Call stamps the time, and each Tick
 * grows the ring by 5, up to 110, while the call is under 100 ms old, then shrinks it afterwards.
 * GetColorAtPoint blends the fixed event colour over a supplied effect colour inside the ring.
 */
#region Includes
using System;
using System.Linq;
using System.Windows;
using AimoFX;
#endregion // Includes

namespace AimoEffect
{
    class EasyShiftEvent
    {
        #region Variables
        private readonly Point _EASY_SHIFT_BUTTON = new Point(70, 60);
        private readonly Color _OLD_COLOR = new Color(101, 195, 247, 255);
        private readonly Color _NEW_COLOR = new Color(50, 162, 219, 255);
        private const int _RING_INCREASE = 5;
        private const int _RING_MAXIMUM_SIZE = 110;
        private const int _TIME_TO_RETREAT = 100;
        private int ringSize;
        /// <summary>
        /// Starts as DateTime.MinValue, so a Tick before any Call retreats at once.
        /// </summary>
        private DateTime lastCallTime;
        private Color eventColor;
        #endregion //Variables
        #region Construction

        public EasyShiftEvent()
        {
            eventColor = _NEW_COLOR;
        }
        #endregion //Construction

        #region Interface
        public void Call()
        {
            Ex.Output("EventSystem.Call");
            lastCallTime = DateTime.Now;
        }

        /// <summary>
        /// Finishes on the tick the ring reaches zero or below, and keeps returning true until a
        /// new call arrives.
        /// </summary>
        public bool Tick() //Returns true when the ring has fully retreated
        {
            bool bFinished = false;
            TimeSpan timeFromLastCall = DateTime.Now.Subtract(lastCallTime);
            if (timeFromLastCall.TotalMilliseconds > _TIME_TO_RETREAT)
            {
                ringSize -= _RING_INCREASE;
                if (ringSize <= 0) 
                {
                    ringSize = 0;
                    bFinished = true;
                }
            }
            else 
            {
                ringSize = Math.Min(ringSize + _RING_INCREASE, _RING_MAXIMUM_SIZE);
            }
            Ex.Output("RingSize: {0}", ringSize);
            return bFinished;
        }

        public Color GetColorAtPoint(Point pt, Color effectColorAtPoint)
        {
            return GetColorAtDistance(Ex.DistanceTo(_EASY_SHIFT_BUTTON, pt), effectColorAtPoint);
        }
        #endregion //Interface
        #region Specifics
        private Color GetColorAtDistance(double distance, Color effectColorAtPoint)
        {
            float coef = 0f;
            if (distance < ringSize)
            {
                // The weight is 1 at the button and 0 at the ring edge. For example, distance 55
                // in a ring of 110 gives cos(π/4) ≈ 0.71, so the ring colour gets 0.71 and the
                // effect colour 0.29.
                coef = (float)Math.Cos((distance / ringSize) * (Math.PI / 2));
                Color ringColor = new Color(eventColor);
                ringColor.A = coef;
                Color effectColor = new Color(effectColorAtPoint);
                effectColor.A = 1f - coef;
                return Color.BlendByAlpha(ringColor, effectColor);
            }
            return effectColorAtPoint;
        }
        #endregion // Specifics
    }
}
