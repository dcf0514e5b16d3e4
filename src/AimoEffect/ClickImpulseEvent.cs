/*
 * Draws two expanding rings, one per mouse side, centred on fixed points in the frame and tinted
 * with the complementary hue of a seed colour. SendClick stamps the time for a side. Each Tick
 * grows that side's ring while its click is recent and shrinks it otherwise, and reports when both
 * rings have gone. GetColorAtPoint then blends the ring colour over a supplied effect colour for
 * each pixel.
 */
#region Includes
using System;
using System.Linq;
using System.Windows;
using AimoFX;
#endregion // Includes

namespace AimoEffect
{
    class ClickImpulseEvent
    {
        #region Variables declaration
        private readonly Point _MOUSE_LEFT = new Point(70, 35);
        private readonly Point _MOUSE_RIGHT = new Point(120, 35);
        private readonly Point _MOUSE_MIDDLE = new Point(95, 35);

        /// <summary>
        /// Rings change by this many pixels per Tick and never exceed the maximum. A side starts
        /// shrinking once its last click is more than 500 ms old.
        /// </summary>
        private const int _RING_INCREASE = 3;
        private const int _RING_MAXIMUM_SIZE = 110;
        private const int _TIME_TO_RETREAT = 500;
        private Color eventColor;
        #endregion // Variables declaration

        #region Variables definition

        private int ringSize_Left, ringSize_Right;
        /// <summary>
        /// Both default to DateTime.MinValue, so before any click both rings count as retreating.
        /// </summary>
        private DateTime lastClickTime_Left, lastClickTime_Right;

        public Color EventColor
        {
            set { eventColor = value; }
            get { return eventColor; }
        }
        #endregion // Variables definition

        #region Interface
        public ClickImpulseEvent()
        {

        }

        public void SendClick(int side)
        {
            // 0 means left, and every other value is treated as right.
            switch (side)
            {
                case 0:
                    lastClickTime_Left = DateTime.Now;
                    return;
                default:
                    lastClickTime_Right = DateTime.Now;
                    return;
            }
        }

        public bool Tick()
        {
            TimeSpan sinceLastClick_Left = DateTime.Now.Subtract(lastClickTime_Left);
            TimeSpan sinceLastClick_Right = DateTime.Now.Subtract(lastClickTime_Right);
            Ex.Output("RingSizes. Left: {0}, Right: {1}", ringSize_Left, ringSize_Right, false); 
            bool left_finished = false, right_finished = false;

            // A side counts as finished only after a subtraction drops below zero. So a ring at 3
            // reaches 0 on one tick and reports finished on the next. The method returns true only
            // when both sides finish on the same tick.
            if (sinceLastClick_Left.TotalMilliseconds > _TIME_TO_RETREAT)
            {
                ringSize_Left -= _RING_INCREASE;
                if (ringSize_Left < 0)
                {
                    ringSize_Left = 0;
                    left_finished = true;
                }
            }
            else
            {
                ringSize_Left += _RING_INCREASE;
                ringSize_Left = Math.Min(ringSize_Left, _RING_MAXIMUM_SIZE);
            }

            if (sinceLastClick_Right.TotalMilliseconds > _TIME_TO_RETREAT)
            {
                ringSize_Right -= _RING_INCREASE;
                if (ringSize_Right < 0)
                {
                    ringSize_Right = 0;
                    right_finished = true;
                }
            }
            else
            {
                ringSize_Right += _RING_INCREASE;
                ringSize_Right = Math.Min(ringSize_Right, _RING_MAXIMUM_SIZE);
            }

            return left_finished && right_finished;
        }

        public Color GetColorAtPoint(Point pt, Color effectColorAtPoint, Color seedColor)
        {
            Color _seedColor;

            // Without a seed, the event colour is copied.
            if (seedColor == null) 
            {
                _seedColor = new Color(EventColor);
            }
            else
            {
                _seedColor = seedColor;
            }

            float h = 0f, s = 0f, v = 0f;
            ColorEx.ToHSV(_seedColor, out h, out s, out v);
            // Turns the hue halfway round the circle. For example, 0.25 becomes (90 + 180) % 360 =
            // 270, which is 0.75.
            h = ((360f * h + 180) % 360f) / 360f;
            _seedColor = Color.FromHSV(h, s, v);
            return GetColorAtDistance(Ex.DistanceTo(_MOUSE_LEFT, pt), Ex.DistanceTo(_MOUSE_RIGHT, pt), _seedColor, effectColorAtPoint);
        }

        #endregion //Interface

        #region Specifics
        private Color GetColorAtDistance(double distance_Left, double distance_Right, Color colorAtSeedPoint, Color effectColorAtPoint)
        {
            float coef_Left = 0f, coef_Right = 0f;
            // The strict comparison also keeps a ring size of zero out of the division below.
            bool l_processed = distance_Left < ringSize_Left;
            bool r_processed = distance_Right < ringSize_Right;
            if (l_processed)
            {
                // The weight falls from 1 at the click point to 0 at the ring edge. At half the
                // ring size it is cos(π/4) ≈ 0.71.
                coef_Left = (float)Math.Cos((distance_Left / ringSize_Left) * (Math.PI / 2));
            }

            if (r_processed)
            {
                coef_Right = (float)Math.Cos((distance_Right / ringSize_Right) * (Math.PI / 2));
            }
            
            if (l_processed || r_processed)
            {
                // Where the rings overlap, the stronger weight wins. The ring colour and the
                // effect colour are blended with weights alpha and 1 − alpha.
                float alpha = Math.Max(coef_Left, coef_Right);
                Color ringColor = new Color(colorAtSeedPoint);
                ringColor.A = alpha;
                Color effectColor = new Color(effectColorAtPoint);
                effectColor.A = 1f - alpha;
                return Color.BlendByAlpha(ringColor, effectColor);
            }

            // Outside both rings, the effect colour is returned unchanged.
            return effectColorAtPoint;
        }
        #endregion // Specifics
    }
}
