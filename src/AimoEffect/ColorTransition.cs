/*
 * Moves a colour from a start value to a target in HSV space, by a fixed amount per component on
 * each GetNext call. It reports completion once hue, saturation and value have all reached the
 * target. The constructor fixes each component's step size and direction, and GetNext advances the
 * components independently and converts the result back to a colour.
 */
namespace AimoEffect
{
    using AimoFX;
    using System;
    using System.Linq;

    class ColorTransition
    {
        AimoFX.Color oldColor;
        AimoFX.Color newColor;
        AimoFX.Color currentColor;

        float oldHue;
        float oldSat;
        float oldVal;

        float newHue;
        float newSat;
        float newVal;

        /// <summary>
        /// Each step is 0.15 per call; the constructor multiplies it by any positive speed, so a
        /// speed of 0.5 gives 0.075.
        /// </summary>
        float hueStep = _step;
        float satStep = _step;
        float valStep = _step;

        private const float _step = 0.15f;

        bool hueFinished;
        bool satFinished;
        bool valFinished;

        bool isStarted;
        bool isFinished;
        public bool IsStarted { get { return isStarted; } set { isStarted = value; } }
        /// <summary>
        /// Reading this property has a side effect: once all three components are done, it clears
        /// IsStarted and sets isFinished so the finished state stays set.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                if (hueFinished && satFinished && valFinished)
                {
                    isStarted = false;
                    isFinished = true;
                }
                return isFinished;
            }
            set { isFinished = value; }
        }

        public ColorTransition(AimoFX.Color from, AimoFX.Color to, float speed = -1.0f)
        {
            oldColor = new AimoFX.Color(from);
            newColor = new AimoFX.Color(to);

            currentColor = new AimoFX.Color(from);

            // If a conversion throws, that colour's components stay at 0.
            try
            {
                AimoFX.Color.RGB2HSV(oldColor, out oldHue, out oldSat, out oldVal);
            }
            catch (Exception) { }
            try
            {
                AimoFX.Color.RGB2HSV(newColor, out newHue, out newSat, out newVal);
            }
            catch (Exception) { }

            if (speed > 0)
            {
                hueStep *= speed;
                satStep *= speed;
                valStep *= speed;
            }

            if (newHue - oldHue < 0)
            {
                hueStep *= -1;
            }
            if (newSat - oldSat < 0)
            {
                satStep *= -1;
            }
            if (newVal - oldVal < 0)
            {
                valStep *= -1;
            }

            // Hue is circular, so a gap larger than 0.5 is crossed the short way, through the wrap
            // point. From 0.9 to 0.1, the sign first turns negative and then back to positive
            // here. GetNext then moves 0.9 to 1.05, wraps it to 0.01, and snaps to 0.1 on the next
            // call.
            if (Math.Abs(newHue - oldHue) > 0.5) //gehen über den "Rand"
            {
                hueStep *= -1;
            }
        }

        public AimoFX.Color GetNext()
        {
            if (IsFinished)
                return newColor;

            isStarted = true;

            // A component within one step of its target snaps to it and is marked finished, so the
            // last step never overshoots.
            if (Math.Abs(oldHue - newHue) < Math.Abs(hueStep))
            {
                oldHue = newHue;
                hueFinished = true;
            }
            else if (!hueFinished)
            {
                oldHue = oldHue + hueStep;
                if (oldHue > 1 && newHue + Math.Abs(hueStep) < 1)
                {
                    oldHue = 0.01f;
                }
                if (oldHue < 0)
                {
                    oldHue = 0.99f;
                }
            }

            if (Math.Abs(oldSat - newSat) < Math.Abs(satStep) )
            {
                oldSat = newSat;
                satFinished = true;
            }
            else if(!satFinished)
            {
                oldSat = oldSat + satStep;
                if (oldSat > 1)
                {
                    oldSat = 0.01f;
                }
                if (oldSat < 0)
                {
                    oldSat = 0.99f;
                }
            }

            if (Math.Abs(oldVal - newVal) < Math.Abs(valStep))
            {
                oldVal = newVal;
                valFinished = true;
            }
            else if (!valFinished)
            {
                oldVal = oldVal + valStep;

                if (oldVal > 1)
                {
                    oldVal = 0.01f;
                }
                if (oldVal < 0)
                {
                    oldVal = 0.99f;
                }
            }

            currentColor = AimoFX.Color.FromHSV(oldHue, oldSat, oldVal);

            return currentColor;
        }
    }
}
