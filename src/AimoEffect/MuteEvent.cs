/*
 * Runs a frame-by-frame mute/unmute light animation as a small state machine: Play starts it from
 * idle, and each Tick moves it from fading the current color to black, to repeating a
 * black-to-event-color pulse while muted, to fading back in once unmuted. GetColor and GetStatus
 * read the same phase and tick counter, so they describe the frame that Tick last produced. The
 * pulse reads the precomputed blackToEvent table, so EventColor must be set before the muted loop
 * runs. Tick returns true only on the frame where the fade back in finishes and the machine
 * returns to idle.
 */
using AimoFX;
using System.Threading;

namespace AimoEffect
{
    class MuteEvent
    {
        /// <summary>
        /// Holds 41 colors that rise from black to the event color and fall back to black; Tick
        /// indexes it by tick during the muted loop.
        /// </summary>
        private Color[] blackToEvent;
        /// <summary>
        /// Holds twenty colors that step down from near the effect color to black; it is rebuilt
        /// each time EffectColor is set.
        /// </summary>
        private Color[] effectToBlack;
        private Color effectColor;
        private Color eventColor;
        /// <summary>
        /// Internal phases held in currentPhase; the public constants below are the status codes
        /// that GetStatus reports.
        /// </summary>
        private const int _NOTHING = 0;
        private const int _FADING_TO_BLACK = 1;
        private const int _MUTE_ANIMATION = 2;
        private const int _UNMUTE = 3;
        public const int _NOTHINGNESS = -1;
        public const int _COLOR_TO_BLACK = 0;
        public const int _BLACK = 1;
        public const int _BLACK_TO_RED = 2;
        public const int _RED = 3;
        public const int _RED_TO_BLACK = 4;
        public const int _BLACK_TO_COLOR = 5;
        public const int _COLOR = 6;
        private const int _TICKS_TILL_FADED_TO_BLACK = 10;
        private const int _BLACK_TO_RED_LENGTH = 41;

        /// <summary>
        /// Counts frames within the current phase; it is reset to 0 at each phase change, and the
        /// muted loop sets it to -1 to wrap.
        /// </summary>
        private int tick;
        private int currentPhase;
        private bool mute;
        private Color returnColor;
        private Mutex mut;

        public Color EffectColor
        {
            get { return effectColor; }
            set
            {
                effectColor = value;
                // Setting the color also rebuilds its lookup table, so the table always matches
                // the current value.
                CreateEffectoToBlack(effectColor);
            }
        }

        public Color EventColor
        {
            get { return eventColor; }
            set
            {
                eventColor = value;
                CreateBlackToEvent(eventColor);
            }
        }

        /// <summary>
        /// Reads and writes go through the mutex, but Tick, Play and GetColor use the returnColor
        /// and mute fields directly.
        /// </summary>
        private Color ReturnColor
        {
            get
            {
                mut.WaitOne();
                Color clr = returnColor;
                mut.ReleaseMutex();
                return clr;
            }
            set
            {
                mut.WaitOne();
                returnColor = value;
                mut.ReleaseMutex();
            }
        }

        private bool Mute
        {
            get
            {
                mut.WaitOne();
                bool tmp = mute;
                mut.ReleaseMutex();
                return tmp;
            }
            set
            {
                mut.WaitOne();
                mute = value;
                mut.ReleaseMutex();
            }
        }

        public MuteEvent()
        {
            mut = new Mutex();
            mute = false;
        }

        public Color GetColor(Color other = null)
        {
            if (currentPhase == _FADING_TO_BLACK)
            {
                // With tick at 4, alpha is 0.4, so the caller's color at alpha 0.6 is blended with
                // black at alpha 0.4.
                float alpha = tick / (float)_TICKS_TILL_FADED_TO_BLACK;
                Color tmp = new Color(other);
                tmp.A = 1F - alpha;
                Color tmp2 = new Color(0F, 0F, 0F, alpha);
                returnColor = Color.BlendByAlpha(tmp, tmp2);
            }
            else if (currentPhase == _UNMUTE)
            {
                // The fade back in is spread over 20 ticks, twice as long as the fade out, and its
                // alpha runs the other way.
                float alpha = tick / (2F * _TICKS_TILL_FADED_TO_BLACK);
                Color tmp = new Color(other);
                tmp.A = alpha;
                Color tmp2 = new Color(0F, 0F, 0F, 1F - alpha);
                returnColor = Color.BlendByAlpha(tmp, tmp2);
            }
            // In every other phase this returns the color that Tick last stored.
            return returnColor;
        }

        public int GetStatus()
        {
            switch (currentPhase)
            {
                case _NOTHING: return _NOTHINGNESS;
                case _FADING_TO_BLACK:
                    {
                        if (tick == 0)
                        {
                            return _COLOR;
                        }
                        if (tick == _TICKS_TILL_FADED_TO_BLACK)
                        {
                            return _BLACK;
                        }
                        return _COLOR_TO_BLACK;
                    }
                case _MUTE_ANIMATION:
                    {
                        // Integer division gives 41/3 = 13 and 82/3 = 27. So ticks 0 and 40 are
                        // BLACK, 1–12 are BLACK_TO_RED, 13–27 are RED and 28–39 are RED_TO_BLACK.
                        if (tick == 0 || tick == (_BLACK_TO_RED_LENGTH - 1))
                        {
                            return _BLACK;
                        }
                        if (tick < _BLACK_TO_RED_LENGTH / 3)
                        {
                            return _BLACK_TO_RED;
                        }
                        if (tick > 2 * _BLACK_TO_RED_LENGTH / 3)
                        {
                            return _RED_TO_BLACK;
                        }
                        return _RED;
                    }
                case _UNMUTE:
                    {
                        if (tick == 0)
                        {
                            return _BLACK;
                        }
                        if (tick == 2 * _TICKS_TILL_FADED_TO_BLACK)
                        {
                            return _COLOR;
                        }
                        return _BLACK_TO_COLOR;
                    }
                default: return _NOTHINGNESS;
            }
        }

        public bool Tick()
        {
            switch (currentPhase)
            {
                case _FADING_TO_BLACK:
                    {
                        // Ticks 1 to 10 are the fade, and the eleventh call switches to the muted
                        // loop with tick back at 0.
                        if (tick >= _TICKS_TILL_FADED_TO_BLACK)
                        {
                            tick = 0;
                            currentPhase = _MUTE_ANIMATION;
                            return false;
                        }
                        tick++;
                        return false;
                    }
                case _MUTE_ANIMATION:
                    {
                        // After the last index (40), tick is set to -1 so the increment below
                        // lands on 0 and the pulse starts again.
                        if (tick >= _BLACK_TO_RED_LENGTH - 1)
                        {
                            tick = -1;
                        }
                        if (mute)
                        {
                            tick++;
                            returnColor = blackToEvent[tick];
                            return false;
                        }
                        else
                        {
                            // Once unmuted, the pulse keeps running until it wraps to -1 (or is
                            // still at 0 on entry), so the current pulse always finishes before
                            // the fade back in.
                            if (tick <= 0)
                            {
                                tick = 0;
                                currentPhase = _UNMUTE;
                                return false;
                            }
                            tick++;
                            returnColor = blackToEvent[tick];
                            return false;
                        }
                    }
                case _UNMUTE:
                    {
                        // The phase returns true only once, after 20 increments, and then goes
                        // idle.
                        if (tick >= 2 * _TICKS_TILL_FADED_TO_BLACK)
                        {
                            tick = 0;
                            currentPhase = _NOTHING;
                            return true;
                        }
                        tick++;
                        return false;
                    }
                default:
                    {
                        // When idle, tick keeps counting and the stored color is set to black.
                        tick++;
                        returnColor = new Color(0, 0, 0, 255);
                        return false;
                    }
            }
        }

        /// <summary>
        /// The mute flag is updated on every call, but only an idle machine restarts. Calling
        /// Play(false) during the muted loop ends it after the current pulse.
        /// </summary>
        public void Play(bool mute)
        {
            this.mute = mute;
            if (currentPhase == _NOTHING)
            {
                tick = 0;
                currentPhase = _FADING_TO_BLACK;
            }
        }

        private void CreateBlackToEvent(Color eventColor)
        {
            blackToEvent = new Color[_BLACK_TO_RED_LENGTH];
            // With 41 entries, mid is 20. Index 0 is black and index 20 is the peak at about the
            // full event color.
            int mid = blackToEvent.Length / 2;
            for (int i = 0; i < blackToEvent.Length; i++)
            {
                if (i <= mid)
                {
                    blackToEvent[i] = new Color(i * (eventColor.R / mid), i * (eventColor.G / mid), i * (eventColor.B / mid), 1F);
                }
                else
                {
                    // This mirrors the first half: index 25 copies index 15, and index 40 copies
                    // index 0, which is black.
                    blackToEvent[i] = blackToEvent[blackToEvent.Length - 1 - i];
                }
            }
        }

        private void CreateEffectoToBlack(Color effectColor)
        {
            effectToBlack = new Color[2 * _TICKS_TILL_FADED_TO_BLACK];
            // The value scaled by i is written at Length-1-i, so i = 0 (black) lands at index 19
            // and i = 19 lands at index 0.
            for (int i = 0; i < effectToBlack.Length; i++)
                effectToBlack[effectToBlack.Length - i - 1] = new Color(i * (effectColor.R / effectToBlack.Length), i * (effectColor.G / effectToBlack.Length), i * (effectColor.B / effectToBlack.Length), 1F);
        }
    }
}
