/*
 * Drives short lighting effects on a per-pixel Color grid and on the parent AimoEffect's two-color
 * theme, one step per PlayEvent call. RegisterEvent stores the event id, its integer argument and,
 * optionally, a new frame with a backup copy, then marks the effect as playing and plays the first
 * step. Later PlayEvent calls dispatch on the stored id to one Event_ method. Progress between
 * calls lives in callCount, and the frame-painting effects cache their gradient in smoothColorLine
 * until they end or a new event is registered. Most frame writes, IsPlaying access and theme
 * changes are wrapped in the tMut mutex, and while an unmute is running every event is redirected
 * to it.
 */
using System;
using System.Collections.Generic;
using AimoFX;
using System.Threading;
using System.Windows;

namespace AimoEffect
{
    class EventSystem
    {
        /// <summary>
        /// Event kinds handled by PlayEvent. EVENT_NOTHING is -1, so the rest count up from 0:
        /// EVENT_MUTE is 0 and EVENT_MOUSE_SPEED is 7. APPLICATION_START, CLICK_CHARGE and
        /// MOUSE_SPEED reach no effect in PlayEvent.
        /// </summary>
        public enum EventID
        {
            EVENT_NOTHING = -1,
            EVENT_MUTE,
            EVENT_DPI,
            EVENT_TIMEOUT,
            EVENT_APPLICATION_START,
            EVENT_VOLUME,
            EVENT_CLICK_CHARGE,
            EVENT_CLICK_IMPULSE,
            EVENT_MOUSE_SPEED
        }

        /// <summary>
        /// Set back to EVENT_NOTHING when the volume effect stops.
        /// </summary>
        EventID lastEvent = EventID.EVENT_NOTHING;

        EventID selectedEvent;
        /// <summary>
        /// Color the effects blend toward or paint with. It starts as Color(1, 0, 0, 255), the same
        /// value the mute and timeout sequences use as one of their theme steps.
        /// </summary>
        Color eventColor;
        public Color EventColor
        {
            get { return eventColor; }
            set { eventColor = value; }
        }
        bool isPlaying;
        /// <summary>
        /// Set to true by RegisterEvent and set to false by the branch that ends an effect; both
        /// accessors go through tMut.
        /// </summary>
        public bool IsPlaying
        {
            get {
                tMut.WaitOne();
                bool b = this.isPlaying;
                tMut.ReleaseMutex();
                return isPlaying; }
            private set {
                tMut.WaitOne();
                this.isPlaying = value;
                tMut.ReleaseMutex();
            }
        }
        /// <summary>
        /// Multiplies the per-call advance of the moving-band effects (timeout, DPI, click impulse)
        /// and is passed to every ChangeColorTheme call as its speed argument.
        /// </summary>
        float speed;
        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }
        AimoEffect Parent;
        /// <summary>
        /// Theme colors captured from the parent on the first step of a mute or timeout. The
        /// restore sequences scale these colors and compare the theme against them to find their
        /// way back.
        /// </summary>
        Color oldMinColor;
        public Color OldMinColor
        {
            get { return oldMinColor; }
            set { oldMinColor = value; }
        }
        Color oldMaxColor;
        public Color OldMaxColor
        {
            get { return oldMaxColor; }
            set { oldMaxColor = value; }
        }

        /// <summary>
        /// Pixel grid indexed [x, y], written by the effects and read by GetColorAtPoint.
        /// RegisterEvent may replace it with the caller's array; after that, effect steps write
        /// into that array directly.
        /// </summary>
        Color[,] frame;
        /// <summary>
        /// Cached gradient with one entry per painted row. Null means the next effect step rebuilds
        /// it from the current theme; RegisterEvent and the stopping branches set it to null.
        /// </summary>
        Color[] smoothColorLine;
        /// <summary>
        /// Copy of the frame passed to RegisterEvent, from which Event_Volume restores the rows
        /// above its bar; it is only set when a frame is passed.
        /// </summary>
        Color[,] backupFrame;
        ColorTransition[,] transitions;
        List<ColorTransition> transitionList;
        Dictionary<Point, ColorTransition> transitionPointDictionary;
        /// <summary>
        /// Guards frame, isPlaying and the calls that change the parent's theme.
        /// </summary>
        Mutex tMut;
        Size size;
        Point middlePoint;
        bool transitioning;
        /// <summary>
        /// Set by Event_Mute once an unmute starts and cleared only when the theme is back at the
        /// saved colors. While it is set, RegisterEvent and PlayEvent redirect to the unmute and
        /// Event_Volume returns at once.
        /// </summary>
        bool currentlyUnMuting;
        /// <summary>
        /// Sizes the frame from frameSize, with width and height truncated to int, and keeps the
        /// bounds that limit where Event_Click_Impulse may paint. Example: a 10.6 by 6 size gives a
        /// 10 by 6 grid and a middle point of (5.3, 3).
        /// </summary>
        public EventSystem(AimoEffect parent, Size frameSize,
            int minX, int maxX, int minY, int maxY)
        {
            AimoFX.Logger.Write(Logger.Level.Debug, "EventSystem.EventSystem()");
            eventColor = new Color(1, 0, 0, 255);

            this.Parent = parent;
            this.size = frameSize;
            this.minX = minX;
            this.minY = minY;
            this.maxX = maxX;
            this.maxY = maxY;
            this.middlePoint = new Point(this.size.Width / 2.0, this.size.Height / 2.0);
            this.frame = new Color[(int)frameSize.Width, (int)frameSize.Height];
            this.tMut = new Mutex();
            this.isPlaying = false;
            this.lastCallTime = DateTime.Now;
            this.lastRegistertime = DateTime.Now;
        }

        /// <summary>
        /// Reads one pixel under tMut. The point's coordinates are truncated toward zero, so (3.7,
        /// 2.2) reads frame[3, 2].
        /// </summary>
        public Color GetColorAtPoint(Point pt)
        {
            tMut.WaitOne();
            Color ret = frame[(int)pt.X, (int)pt.Y];
            tMut.ReleaseMutex();

            return ret;
        }


        /// <summary>
        /// Starts an event and plays its first step. A non-null frame becomes the live frame and is
        /// also cloned into backupFrame; with null, the previous frame and backup stay. The cached
        /// gradient is dropped so that the first step rebuilds it from the current theme. callCount
        /// keeps the value the last effect left, except for click impulse.
        /// </summary>
        public void RegisterEvent(EventID id, int additionalInfo, Color[,] frame = null)
        {
            // While this flag is set, PlayEvent returns at once, so no step runs on half-replaced
            // state. It is cleared just before the first step.
            this.playingBlocked = true;
            AimoFX.Logger.Write(Logger.Level.Debug, "EventSystem.RegisterEvent({0}. {1})", id, additionalInfo);
            Ex.Output("$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$  RegisterEvent({0}, {1})", id, additionalInfo);
            if (frame != null)
            {
                this.frame = frame;
                this.backupFrame = (Color[,])frame.Clone();
            }
            this.additionalInfo = additionalInfo;
            this.selectedEvent = id;
            this.smoothColorLine = null;

            // An unmute in progress overrides the request: the stored event becomes mute with
            // argument 1, so the unmute sequence continues instead of the new effect.
            if (currentlyUnMuting)
            {
                Ex.Output("currentlyUnMuting");
                this.additionalInfo = 1;
                this.selectedEvent = EventID.EVENT_MUTE;
            }
            #region Initialisierung Events
            // Tests the requested id rather than selectedEvent, so this also runs when an unmute
            // has replaced the selection. The impulse band starts at row minY.
            if (id == EventID.EVENT_CLICK_IMPULSE)
            {
                callCount = minY;
            }
            #endregion
            this.playingBlocked = false;
            // IsPlaying is set before the first step, so an effect that ends on its first call
            // leaves it false again.
            this.IsPlaying = true;
            PlayEvent();

            Ex.Output("Exiting RegisterEvent()");
        }

        DateTime lastCallTime;
        DateTime lastRegistertime;

        #region Event-Vars
        /// <summary>
        /// Runs one step of the stored event. Each Event_ method keeps its progress in callCount,
        /// so repeated calls advance the animation until that method clears IsPlaying.
        /// </summary>
        public void PlayEvent()
        {
            if (playingBlocked)
            {
                Ex.Output("Playing Blocked");
                return;
            }
            Ex.Output("PlayEvent() {0}, {1}", selectedEvent, additionalInfo);
            AimoFX.Logger.Write(Logger.Level.Debug, "EventSystem.PlayEvent()");

            // Whatever event is stored, an unmute in progress keeps running Event_Mute with 1.
            if (currentlyUnMuting)
            {
                this.Event_Mute(1);
                return;
            }

            switch (selectedEvent)
            {
                case EventID.EVENT_NOTHING:
                    break;
                case EventID.EVENT_MUTE:
                    Event_Mute(additionalInfo);
                    break;
                case EventID.EVENT_DPI:
                    Event_DPI();
                    break;
                case EventID.EVENT_TIMEOUT:
                    Event_Timeout(additionalInfo);
                    break;
                case EventID.EVENT_APPLICATION_START:
                    break;
                case EventID.EVENT_VOLUME:
                    // Clamps the stored volume to 1..99 and writes it back to the field. The cap
                    // keeps Event_Volume's bar level below the frame height, so its gradient index
                    // stays in range. Negative values pass through and end the volume effect.
                    if (additionalInfo == 0)
                        additionalInfo = 1;
                    if (additionalInfo >= 100)
                        additionalInfo = 99;
                    Event_Volume(additionalInfo);
                    break;
                case EventID.EVENT_CLICK_CHARGE:
                    break;
                case EventID.EVENT_CLICK_IMPULSE:
                    Event_Click_Impulse(additionalInfo);
                    break;
                case EventID.EVENT_MOUSE_SPEED:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Timeout sequence, branching on the additionalInfo field. With 0, the call at callCount 0
        /// saves the theme and brightens it by 2.5, and the call at 1 sets a black theme. Later
        /// calls paint a vertical gradient band that slides down the frame and starts again at the
        /// top. With any other value, each call steps the parent's theme back toward the saved
        /// colors and stops once the theme equals them.
        /// </summary>
        private void Event_Timeout(int startStop)
        {
            if (additionalInfo == 0)
            {
                if (callCount == 0)
                {
                    // Saved so that the restore branch can compare the parent's theme against them
                    // and end there.
                    OldMinColor = new Color(Parent.CMin);
                    OldMaxColor = new Color(Parent.CMax);
                    tMut.WaitOne();
                    Parent.IsTranstitioning = true;
                    tMut.ReleaseMutex();
                    tMut.WaitOne();
                    // Each channel is multiplied by 2.5 and cast to byte, so a channel of 40
                    // becomes 100. The restore branch rebuilds the same scaled colors to recognise
                    // this step.
                    Parent.ChangeColorTheme(
                    new Color(
                        (byte)(Parent.CMin.R * 2.5),
                         (byte)(Parent.CMin.G * 2.5),
                         (byte)(Parent.CMin.B * 2.5), 255),
                    new Color(
                        (byte)(Parent.CMax.R * 2.5),
                         (byte)(Parent.CMax.G * 2.5),
                         (byte)(Parent.CMax.B * 2.5), 255),
                    speed);
                    tMut.ReleaseMutex();
                }
                else if (callCount == 1)
                {
                    tMut.WaitOne();
                    Parent.IsTranstitioning = true;
                    tMut.ReleaseMutex();
                    tMut.WaitOne();
                    Parent.ChangeColorTheme(
                        new Color(0, 0, 0, 255),
                        new Color(0, 0, 0, 255),
                        speed);
                    tMut.ReleaseMutex();
                }
                else
                {
                    // The band is as tall as the frame, so the gradient has one entry per row.
                    int startY = (int)this.size.Height;
                    bool didSth = false;
                    if (this.smoothColorLine == null)
                    {
                        this.smoothColorLine = new Color[startY];

                        float hueCMin;
                        float hueCMed;
                        float satCMin;
                        float satCMed;
                        float valCMin;
                        float valCMed;
                        // The gradient runs in HSV from a color made of EventColor's channels
                        // divided by 10 up to EventColor itself.
                        ColorEx.ToHSV(new Color(this.EventColor.R / 10f, this.EventColor.G / 10f, this.EventColor.B / 10f, 1f), out hueCMin, out satCMin, out valCMin);
                        ColorEx.ToHSV(this.EventColor, out hueCMed, out satCMed, out valCMed);

                        double currentHue = hueCMin;
                        double currentSat = satCMin;
                        double currentVal = valCMin;
                        float diffHue = 0;
                        // The hue difference wraps around 1 when the start hue is more than 0.5
                        // above the target. A start of 0.9 and a target of 0.1 give 1 - 0.9 + 0.1
                        // = 0.2, so the hue climbs through 1 instead of falling by 0.8.
                        if (hueCMin > hueCMed)
                        {
                            if (hueCMin - hueCMed > 0.5)
                            {
                                diffHue = 1.0f - hueCMin + hueCMed;
                            }
                            else
                            {
                                diffHue = hueCMed - hueCMin;
                            }
                        }
                        else
                        {
                            diffHue = hueCMed - hueCMin;
                        }

                        // Saturation and value reuse the hue rule, so a drop of more than 0.5
                        // becomes a rise. Going from 0.9 to 0.2 gives 0.3, which the loop below
                        // carries past 1 and resets to 0.
                        float diffSat = 0;
                        if (satCMin > satCMed)
                        {
                            if (satCMin - satCMed > 0.5)
                            {
                                diffSat = 1.0f - satCMin + satCMed;
                            }
                            else
                            {
                                diffSat = satCMed - satCMin;
                            }
                        }
                        else
                        {
                            diffSat = satCMed - satCMin;
                        }

                        float diffVal = 0;
                        if (valCMin > valCMed)
                        {
                            if (valCMin - valCMed > 0.5)
                            {
                                diffVal = 1.0f - valCMin + valCMed;
                            }
                            else
                            {
                                diffVal = valCMed - valCMin;
                            }
                        }
                        else
                        {
                            diffVal = valCMed - valCMin;
                        }

                        // Each half of the line covers the full difference, so the per-row step
                        // divides by half the length. With 300 rows and a hue difference of 0.3,
                        // each row moves 0.3 / 150 = 0.002.
                        double h = (double)diffHue / (smoothColorLine.Length / 2);
                        double s = (double)diffSat / (smoothColorLine.Length / 2);
                        double v = (double)diffVal / (smoothColorLine.Length / 2);

                        // Entry 0 is the parent's CMin rather than the computed start color.
                        this.smoothColorLine[0] = Parent.CMin;
                        // The first half climbs toward the target. A value leaving 0..1 is reset
                        // to the opposite end rather than clamped.
                        for (int i = 1; i < (smoothColorLine.Length / 2); i++)
                        {
                            currentHue += h;
                            if (currentHue < 0)
                            {
                                currentHue = 1;
                            }
                            if (currentHue > 1)
                            {
                                currentHue = 0;
                            }

                            currentSat += s;
                            if (currentSat < 0)
                            {
                                currentSat = 1;
                            }
                            if (currentSat > 1)
                            {
                                currentSat = 0;
                            }

                            currentVal += v;
                            if (currentVal < 0)
                            {
                                currentVal = 1;
                            }
                            if (currentVal > 1)
                            {
                                currentVal = 0;
                            }

                            this.smoothColorLine[i] = Color.FromHSV((float)currentHue, (float)currentSat, (float)currentVal);
                        }
                        // The second half walks back by the same steps. Hue still wraps, while
                        // saturation and value are clamped to 0..1.
                        for (int i = smoothColorLine.Length / 2; i < smoothColorLine.Length; i++)
                        {
                            currentHue -= h;
                            if (currentHue < 0)
                            {
                                currentHue = 1;
                            }
                            if (currentHue > 1)
                            {
                                currentHue = 0;
                            }

                            currentSat -= s;
                            if (currentSat < 0)
                            {
                                currentSat = 0;
                            }
                            if (currentSat > 1)
                            {
                                currentSat = 1;
                            }

                            currentVal -= v;
                            if (currentVal < 0)
                            {
                                currentVal = 0;
                            }
                            if (currentVal > 1)
                            {
                                currentVal = 1;
                            }

                            this.smoothColorLine[i] = Color.FromHSV((float)currentHue, (float)currentSat, (float)currentVal);
                        }
                    }
                    // Rows above and below the band are set to Color(0, 0, 0, 1); rows inside take
                    // the gradient entry at their offset from callCount.
                    for (int x = 0; x < size.Width; x++)
                    {
                        for (int y = 0; y < size.Height; y++)
                        {
                            if (y < callCount)
                            {
                                tMut.WaitOne();
                                this.frame[x, y] = new Color(0, 0, 0, 1);
                                tMut.ReleaseMutex();
                            }
                            else if (y >= callCount && y < (callCount + startY))
                            {
                                // The catch releases the mutex taken inside the try, so a failed
                                // write does not leave it held.
                                try
                                {
                                    tMut.WaitOne();
                                    this.frame[x, y] = this.smoothColorLine[y - callCount];
                                    tMut.ReleaseMutex();
                                    didSth = true;
                                }
                                catch (Exception ex)
                                {
                                    tMut.ReleaseMutex();
                                    Ex.Output("Y: {0}, callCout: {1}, y - callCount: {2}", y, callCount, (y - callCount));
                                }
                            }
                            else if (y >= (callCount + startY))
                            {
                                tMut.WaitOne();
                                this.frame[x, y] = new Color(0, 0, 0, 1);
                                tMut.ReleaseMutex();
                            }
                            else
                            {
                                tMut.WaitOne();
                                this.frame[x, y] = new Color(0, 0, 0, 1);
                                tMut.ReleaseMutex();
                            }
                        }
                    }
                    Ex.Output("Event Looped", false);
                    // When no row fell inside the band, it has moved past the bottom. callCount
                    // restarts at 0 and then receives this call's advance plus the 1 added at the
                    // end.
                    if (!didSth)
                    {
                        callCount = 0;
                    }
                    // The advance per call is height × 0.0016 × speed, truncated. For example, 600
                    // rows at speed 2 give (int)1.92 = 1, which with the shared increment below
                    // makes 2 rows per call. Small frames or low speed give 0 here, leaving only
                    // that increment.
                    callCount += (int)((startY * (0.0016f)) * speed);
                }
            }
            else
            {
                // Restore path: the next step is chosen by matching the parent's current theme in
                // this order. The checks are black, the saved colors scaled by 2.5, either color
                // equal to Color(1, 0, 0, 255), both equal to EventColor, and finally the saved
                // colors, which ends the event. A theme matching none of these is left alone and
                // only callCount moves.
                if (Parent.CMin.Equals(new Color(0, 0, 0, 255)) &&
                    Parent.CMax.Equals(new Color(0, 0, 0, 255)))
                {

                    Ex.Output("Transition to old dark colors", false);
                    Parent.IsTranstitioning = true;
                    Parent.ChangeColorTheme(
                        new Color((byte)(oldMinColor.R * 2.5),
                             (byte)(oldMinColor.G * 2.5),
                             (byte)(oldMinColor.B * 2.5), 255),
                        new Color(
                             (byte)(oldMaxColor.R * 2.5),
                             (byte)(oldMaxColor.G * 2.5),
                             (byte)(oldMaxColor.B * 2.5), 255),
                        speed);
                }

                else if (Parent.CMin.Equals(
                    new Color((byte)(oldMinColor.R * 2.5),
                         (byte)(oldMinColor.G * 2.5),
                         (byte)(oldMinColor.B * 2.5), 255)) &&
                    Parent.CMax.Equals(
                    new Color((byte)(oldMaxColor.R * 2.5),
                         (byte)(oldMaxColor.G * 2.5),
                         (byte)(oldMaxColor.B * 2.5), 255)))
                {
                    Ex.Output("Transition to old colors", false);
                    Parent.IsTranstitioning = true;
                    Parent.ChangeColorTheme(OldMinColor, OldMaxColor, speed);
                }

                else if (Parent.CMin.Equals(new Color(1, 0, 0, 255)) ||
                    Parent.CMax.Equals(new Color(1, 0, 0, 255)))
                {
                    Ex.Output("Transition to black", false);
                    Parent.IsTranstitioning = true;
                    Parent.ChangeColorTheme(
                        new Color(0, 0, 0, 255),
                        new Color(0, 0, 0, 255),
                        speed);
                }

                else if (Parent.CMin.Equals(EventColor) &&
                    Parent.CMax.Equals(EventColor))
                {
                    Ex.Output("Transition to dark EventColors", false);
                    Parent.IsTranstitioning = true;
                    Parent.ChangeColorTheme(
                new Color((byte)(EventColor.R * 2.5),
                         (byte)(EventColor.G * 2.5),
                         (byte)(EventColor.B * 2.5), 255),
                new Color((byte)(EventColor.R * 2.5),
                         (byte)(EventColor.G * 2.5),
                         (byte)(EventColor.B * 2.5), 255),
                        speed);
                }

                else if (Parent.CMin.Equals(OldMinColor) &&
                    Parent.CMax.Equals(OldMaxColor))
                {
                    // The theme is back at the saved colors, so the effect stops, and callCount is
                    // cleared before the return skips the increment below.
                    Ex.Output("done, returning", false);
                    Parent.IsTranstitioning = true;
                    this.IsPlaying = false;
                    callCount = 0;
                    return;
                }
            }
            // Call counter for both branches; the capture and black steps depend on it being 0 and
            // 1.
            callCount++;

        }

        bool down = true;
        /// <summary>
        /// Last volume seen and, together with lastCallTime, when it last changed. It starts at -1,
        /// so the first value counts as a change.
        /// </summary>
        int lastVolume = -1;
        /// <summary>
        /// Draws a bar rising from the bottom whose height follows the volume percentage, growing 3
        /// rows per call until it reaches that height. Rows above the bar are restored from
        /// backupFrame. The effect ends once the volume has not changed for more than 333 ms, or at
        /// once when the volume is negative.
        /// </summary>
        private void Event_Volume(int volume)
        {
            if (currentlyUnMuting)
            {
                return;
            }

            // Builds a one-way gradient over the full height, starting from whichever theme color
            // has the nearer hue to EventColor (ties go to CMax) and moving toward EventColor.
            // Unlike the other effects there is no return half, and saturation and value
            // differences are taken straight, without the wrap rule.
            if (this.smoothColorLine == null)
            {
                this.smoothColorLine = new Color[(int)size.Height];
                float hueCMin;
                float hueCMax;
                float hueCMed;
                float satCMin;
                float satCMax;
                float satCMed;
                float valCMin;
                float valCMax;
                float valCMed;

                tMut.WaitOne();
                ColorEx.ToHSV(Parent.CMin, out hueCMin, out satCMin, out valCMin);
                tMut.ReleaseMutex();
                tMut.WaitOne();
                ColorEx.ToHSV(Parent.CMax, out hueCMax, out satCMax, out valCMax);
                tMut.ReleaseMutex();
                tMut.WaitOne();
                ColorEx.ToHSV(EventColor, out hueCMed, out satCMed, out valCMed);
                tMut.ReleaseMutex();

                float hue;
                float sat;
                float val;
                if (Math.Abs(hueCMax - hueCMed) > Math.Abs(hueCMin - hueCMed))
                {
                    hue = hueCMin;
                    sat = satCMin;
                    val = valCMin;
                }
                else
                {
                    hue = hueCMax;
                    sat = satCMax;
                    val = valCMax;
                }


                double currentHue = hue;
                double currentSat = sat;
                double currentVal = val;
                float diffHue = 0;
                if (hue > hueCMed)
                {
                    if (hue - hueCMed > 0.5)
                    {
                        diffHue = 1.0f - hue + hueCMed;
                    }
                    else
                    {
                        diffHue = hueCMed - hue;
                    }
                }
                else
                {
                    diffHue = hueCMed - hue;
                }

                float diffSat = satCMed - sat;

                float diffVal = valCMed - val;

                // One step per entry: 100 rows and a value difference of 0.5 give 0.005 per row.
                double h = (double)diffHue / smoothColorLine.Length;
                double s = (double)diffSat / smoothColorLine.Length;
                double v = (double)diffVal / smoothColorLine.Length;

                tMut.WaitOne();
                // Entry 0 is CMin even when the gradient started from CMax.
                this.smoothColorLine[0] = new Color(Parent.CMin);
                tMut.ReleaseMutex();
                for (int i = 1; i < (smoothColorLine.Length); i++)
                {
                    currentHue += h;
                    if (currentHue < 0)
                    {
                        currentHue = 1;
                    }
                    if (currentHue > 1)
                    {
                        currentHue = 0;
                    }

                    currentSat += s;
                    if (currentSat < 0)
                    {
                        currentSat = 1;
                    }
                    if (currentSat > 1)
                    {
                        currentSat = 0;
                    }

                    currentVal += v;
                    if (currentVal < 0)
                    {
                        currentVal = 1;
                    }
                    if (currentVal > 1)
                    {
                        currentVal = 0;
                    }

                    this.smoothColorLine[i] = Color.FromHSV((float)currentHue, (float)currentSat, (float)currentVal);
                }
            }

            Ex.Output("Event_Volume({0}) {1}", volume, lastVolume);

            // Only a changed, non-negative volume refreshes the timestamp, so repeating the same
            // value lets the 333 ms timeout run out.
            if (lastVolume != volume && volume >= 0)
            {
                lastVolume = volume;
                lastCallTime = DateTime.Now;
            }

            // Turns this call into a stop once the volume has not changed for over 333 ms.
            if (DateTime.Now.Subtract(lastCallTime).TotalMilliseconds > 333)
            {
                if (lastVolume > 0)
                {
                    Ex.Output("TimeOut");
                    volume = -1;
                }
            }

            int level = 0;
            if (volume >= 0)
            {
                // Bar height in rows, capped by callCount so that the bar grows in. With a height
                // of 100 and volume 50 the target is 50 rows, and the capped level goes 0, 3, 6
                // and so on up to 50 when callCount starts at 0.
                level = (int)(this.size.Height * (volume / 100f));
                if (callCount < level)
                {
                    level = callCount;
                }
            }
            else
            {
                // Stopping drops the gradient and zeroes callCount, so the next volume event
                // rebuilds the gradient and grows the bar again.
                this.IsPlaying = false;
                smoothColorLine = null;
                callCount = 0;
                lastEvent = EventID.EVENT_NOTHING;
                Ex.Output("Event_Volume done");
                return;
            }
            for (int y = 0; y < size.Height; y++)
            {
                // currentY counts rows from the bottom. Rows whose count exceeds level are
                // restored from backupFrame; the rest take gradient entry level - currentY, so the
                // bottom row gets entry level and the top of the bar gets entry 0.
                int currentY = (int)this.size.Height - y - 1;
                for (int x = 0; x < size.Width; x++)
                {
                    {
                        if (currentY > level)
                        {
                            tMut.WaitOne();
                            this.frame[x, y] = backupFrame[x, y];
                            tMut.ReleaseMutex();
                        }
                        else
                        {
                            tMut.WaitOne();
                            this.frame[x, y] = smoothColorLine[level - currentY];
                            tMut.ReleaseMutex();
                        }
                    }
                }
            }

            // Fixed growth of 3 rows per call, independent of speed.
            callCount += 3;
        }
        /// <summary>
        /// Sends a gradient band 30 % of the frame height up from the bottom edge, moving per call
        /// by 66 % of the band height times speed. The effect ends on the first call whose band
        /// lies wholly past the top.
        /// </summary>
        private void Event_DPI()
        {
            Ex.Output("EventSystem.Event_DPI, callCount: {0}", callCount, false);
            int startY = (int)(this.size.Height * 0.3);
            bool didSth = false;
            // Same nearer-hue start as Event_Volume, but in two halves: up toward EventColor and
            // back again, with per-row steps taken from half the length.
            if (this.smoothColorLine == null)
            {
                this.smoothColorLine = new Color[startY];

                float hueCMin;
                float hueCMax;
                float hueCMed;
                float satCMin;
                float satCMax;
                float satCMed;
                float valCMin;
                float valCMax;
                float valCMed;
                ColorEx.ToHSV(Parent.CMin, out hueCMin, out satCMin, out valCMin);
                ColorEx.ToHSV(Parent.CMax, out hueCMax, out satCMax, out valCMax);
                ColorEx.ToHSV(EventColor, out hueCMed, out satCMed, out valCMed);

                float hue;
                float sat;
                float val;
                if (Math.Abs(hueCMax - hueCMed) > Math.Abs(hueCMin - hueCMed))
                {
                    hue = hueCMin;
                    sat = satCMin;
                    val = valCMin;
                }
                else
                {
                    hue = hueCMax;
                    sat = satCMax;
                    val = valCMax;
                }


                double currentHue = hue;
                double currentSat = sat;
                double currentVal = val;
                float diffHue = 0;
                if (hue > hueCMed)
                {
                    if (hue - hueCMed > 0.5)
                    {
                        diffHue = 1.0f - hue + hueCMed;
                    }
                    else
                    {
                        diffHue = hueCMed - hue;
                    }
                }
                else
                {
                    diffHue = hueCMed - hue;
                }

                float diffSat = satCMed - sat;

                float diffVal = valCMed - val;

                double h = (double)diffHue / (smoothColorLine.Length / 2);
                double s = (double)diffSat / (smoothColorLine.Length / 2);
                double v = (double)diffVal / (smoothColorLine.Length / 2);

                this.smoothColorLine[0] = Parent.CMin;
                for (int i = 1; i < (smoothColorLine.Length / 2); i++)
                {
                    currentHue += h;
                    if (currentHue < 0)
                    {
                        currentHue = 1;
                    }
                    if (currentHue > 1)
                    {
                        currentHue = 0;
                    }

                    currentSat += s;
                    if (currentSat < 0)
                    {
                        currentSat = 1;
                    }
                    if (currentSat > 1)
                    {
                        currentSat = 0;
                    }

                    currentVal += v;
                    if (currentVal < 0)
                    {
                        currentVal = 1;
                    }
                    if (currentVal > 1)
                    {
                        currentVal = 0;
                    }

                    this.smoothColorLine[i] = Color.FromHSV((float)currentHue, (float)currentSat, (float)currentVal);
                }

                for (int i = smoothColorLine.Length / 2; i < smoothColorLine.Length; i++)
                {
                    currentHue -= h;
                    if (currentHue < 0)
                    {
                        currentHue = 1;
                    }
                    if (currentHue > 1)
                    {
                        currentHue = 0;
                    }

                    currentSat -= s;
                    if (currentSat < 0)
                    {
                        currentSat = 0;
                    }
                    if (currentSat > 1)
                    {
                        currentSat = 1;
                    }

                    currentVal -= v;
                    if (currentVal < 0)
                    {
                        currentVal = 0;
                    }
                    if (currentVal > 1)
                    {
                        currentVal = 1;
                    }

                    this.smoothColorLine[i] = Color.FromHSV((float)currentHue, (float)currentSat, (float)currentVal);
                }
            }
            for (int x = 0; x < size.Width; x++)
            {
                for (int y = 0; y < size.Height; y++)
                {
                    // y counts from the bottom because pixels are written to row Height - y - 1.
                    // Pixels outside the band are set to Color(0, 0, 0, 0).
                    if (y >= callCount && y < (callCount + startY))
                    {
                        try
                        {
                            tMut.WaitOne();
                            this.frame[x, (int)size.Height - y - 1] = smoothColorLine[y - callCount];
                            tMut.ReleaseMutex();
                            didSth = true;
                        }
                        catch (Exception ex)
                        {
                            tMut.ReleaseMutex();
                            Ex.Output("Y: {0}, callCout: {1}, y - callCount: {2}", y, callCount, (y - callCount));
                        }
                    }
                    else
                    {
                        tMut.WaitOne();
                        this.frame[x, (int)size.Height - y - 1] = new Color(0, 0, 0, 0);
                        tMut.ReleaseMutex();
                    }
                }
            }

            Ex.Output("Event Looped", false);
            // No pixel was in the band, so it has passed the top; the effect stops and drops its
            // gradient.
            if (!didSth)
            {
                callCount = 0;
                this.IsPlaying = false;
                smoothColorLine = null;
                Ex.Output("Event_DPI done");
            }
            // Example: height 100 and speed 1 give a 30-row band and an advance of (int)19.8 = 19.
            // The band starts at 0, 19, 38, 57, 76 and 95, and the call with callCount 114 draws
            // nothing and ends the effect. The advance is added on that final call too.
            callCount += (int)((startY * (0.66f)) * speed);
        }

        /// <summary>
        /// Paints a solid EventColor band 10 % of the frame height that moves down from minY.
        /// Painting is limited to the area strictly inside minX..maxX and minY..maxY, and to one
        /// side or the whole width by keyNum. The effect ends on the first call that paints
        /// nothing.
        /// </summary>
        private void Event_Click_Impulse(int keyNum)
        {
            Ex.Output("EventSystem.Event_Click_Impulse, callCount: {0}", callCount, false);
            int startY = (int)(this.size.Height * 0.1);
            bool didSth = false;
            // Gradient built as in Event_DPI, from the nearer-hue theme color toward EventColor
            // and back.
            if (this.smoothColorLine == null)
            {
                this.smoothColorLine = new Color[startY];

                float hueCMin;
                float hueCMax;
                float hueCMed;
                float satCMin;
                float satCMax;
                float satCMed;
                float valCMin;
                float valCMax;
                float valCMed;
                ColorEx.ToHSV(Parent.CMin, out hueCMin, out satCMin, out valCMin);
                ColorEx.ToHSV(Parent.CMax, out hueCMax, out satCMax, out valCMax);
                ColorEx.ToHSV(EventColor, out hueCMed, out satCMed, out valCMed);

                float hue;
                float sat;
                float val;
                if (Math.Abs(hueCMax - hueCMed) > Math.Abs(hueCMin - hueCMed))
                {
                    hue = hueCMin;
                    sat = satCMin;
                    val = valCMin;
                }
                else
                {
                    hue = hueCMax;
                    sat = satCMax;
                    val = valCMax;
                }


                double currentHue = hue;
                double currentSat = sat;
                double currentVal = val;
                float diffHue = 0;
                if (hue > hueCMed)
                {
                    if (hue - hueCMed > 0.5)
                    {
                        diffHue = 1.0f - hue + hueCMed;
                    }
                    else
                    {
                        diffHue = hueCMed - hue;
                    }
                }
                else
                {
                    diffHue = hueCMed - hue;
                }

                float diffSat = satCMed - sat;

                float diffVal = valCMed - val;

                double h = (double)diffHue / (smoothColorLine.Length / 2);
                double s = (double)diffSat / (smoothColorLine.Length / 2);
                double v = (double)diffVal / (smoothColorLine.Length / 2);

                this.smoothColorLine[0] = Parent.CMin;
                for (int i = 1; i < (smoothColorLine.Length / 2); i++)
                {
                    currentHue += h;
                    if (currentHue < 0)
                    {
                        currentHue = 1;
                    }
                    if (currentHue > 1)
                    {
                        currentHue = 0;
                    }

                    currentSat += s;
                    if (currentSat < 0)
                    {
                        currentSat = 1;
                    }
                    if (currentSat > 1)
                    {
                        currentSat = 0;
                    }

                    currentVal += v;
                    if (currentVal < 0)
                    {
                        currentVal = 1;
                    }
                    if (currentVal > 1)
                    {
                        currentVal = 0;
                    }

                    this.smoothColorLine[i] = Color.FromHSV((float)currentHue, (float)currentSat, (float)currentVal);
                }

                for (int i = smoothColorLine.Length / 2; i < smoothColorLine.Length; i++)
                {
                    currentHue -= h;
                    if (currentHue < 0)
                    {
                        currentHue = 1;
                    }
                    if (currentHue > 1)
                    {
                        currentHue = 0;
                    }

                    currentSat -= s;
                    if (currentSat < 0)
                    {
                        currentSat = 0;
                    }
                    if (currentSat > 1)
                    {
                        currentSat = 1;
                    }

                    currentVal -= v;
                    if (currentVal < 0)
                    {
                        currentVal = 0;
                    }
                    if (currentVal > 1)
                    {
                        currentVal = 1;
                    }

                    this.smoothColorLine[i] = Color.FromHSV((float)currentHue, (float)currentSat, (float)currentVal);
                }
            }
            for (int x = 0; x < size.Width; x++)
            {
                for (int y = 0; y < size.Height; y++)
                {
                    // The bounds are exclusive on every side, so row minY itself, where
                    // RegisterEvent starts the band, is never painted.
                    if (y >= (callCount) && y < (callCount + startY)
                        && x > minX && x < maxX && y > minY && y < maxY)
                    {
                        // keyNum 0 paints the left half, 1 the full width and 2 the right half.
                        // The column exactly at half the width is skipped by 0 and 2, and any
                        // other keyNum paints nothing, which ends the effect on its first call.
                        if ((keyNum == 0 && x < size.Width / 2.0) ||
                            (keyNum == 1 || (keyNum == 2 && x > size.Width / 2.0)))
                        {
                            try
                            {
                                tMut.WaitOne();
                                this.frame[x, y] = EventColor;
                                tMut.ReleaseMutex();
                                didSth = true;
                            }
                            catch (Exception ex)
                            {
                                tMut.ReleaseMutex();
                                Ex.Output("Y: {0}, callCout: {1}, y - callCount: {2}", y, callCount, (y - callCount));
                            }
                            // Skips the clearing write below for a painted pixel.
                            continue;
                        }
                    }

                    // Every pixel not painted this call is cleared to Color(0, 0, 0, 0), which
                    // also erases the band's previous position.
                    tMut.WaitOne();
                    this.frame[x, y] = new Color(0, 0, 0, 0);
                    tMut.ReleaseMutex();
                }
            }

            Ex.Output("Event Looped", false);
            if (!didSth)
            {
                callCount = 0;
                this.IsPlaying = false;
                smoothColorLine = null;
                Ex.Output("EventSystem.Event_Click_Impulse done");
            }
            // The advance equals the band height times speed. Height 100 at speed 1 gives 10 rows
            // per call, so consecutive band positions touch without overlapping.
            callCount += (int)((startY * (1.0f)) * speed);
        }

        /// <summary>
        /// Mute and unmute on the parent's theme. With 0, the first call saves the theme and
        /// brightens it by 2.5, then each later call moves through a four-step cycle keyed on
        /// callCount % 4 for as long as the event is played. With any other value, it steps from
        /// wherever the cycle is back to the saved colors and then ends.
        /// </summary>
        private void Event_Mute(int additionalInfo)
        {
            AimoFX.Logger.Write(Logger.Level.Debug, "EventSystem.Event_Mute()");
            if (additionalInfo == 0)
            {
                if (this.callCount == 0)
                {

                    tMut.WaitOne();
                    this.OldMinColor = new Color(this.Parent.CMin);
                    tMut.ReleaseMutex();

                    tMut.WaitOne();
                    this.OldMaxColor = new Color(this.Parent.CMax);
                    tMut.ReleaseMutex();

                    // currentMinColor and currentMaxColor mirror the theme this method last
                    // requested; the unmute branch reads them, not the parent, to choose its next
                    // step.
                    this.currentMinColor = new Color(this.OldMinColor);
                    this.currentMaxColor = new Color(this.OldMaxColor);

                    tMut.WaitOne();
                    Parent.IsTranstitioning = true;
                    tMut.ReleaseMutex();
                    tMut.WaitOne();
                    this.Parent.ChangeColorTheme(
                        new Color((byte)(currentMinColor.R * 2.5),
                         (byte)(currentMinColor.G * 2.5),
                         (byte)(currentMinColor.B * 2.5), 255),
                        new Color((byte)(currentMaxColor.R * 2.5),
                         (byte)(currentMaxColor.G * 2.5),
                         (byte)(currentMaxColor.B * 2.5), 255),
                        this.speed);
                    tMut.ReleaseMutex();
                }
                else
                {
                    if (!this.currentlyUnMuting)
                    {
                        // Without saved colors there is nothing to return to, so the counter is
                        // cleared and no step is taken.
                        if (this.OldMinColor == null || this.OldMaxColor == null)
                        {
                            Ex.Output("Currently not UnMuting, AdditionalInfo {2}, OldMinColor: {0}, OldMaxColor: {1}", oldMinColor, OldMaxColor, additionalInfo);
                            callCount = 0;
                            return;
                        }

                        Ex.Output("callCount: {0}, callCount%4: {1}", callCount, (callCount % 4), false);
                        // Trace from callCount 1: successive calls give black, Color(1, 0, 0,
                        // 255), EventColor and Color(1, 0, 0, 255), then black again at 5.
                        if (callCount % 4 == 1)
                        {
                            tMut.WaitOne();
                            Parent.IsTranstitioning = true;
                            tMut.ReleaseMutex();

                            this.currentMinColor = new Color(0, 0, 0, 255);
                            this.currentMaxColor = new Color(0, 0, 0, 255);
                            tMut.WaitOne();
                            this.Parent.ChangeColorTheme(currentMinColor, currentMaxColor, this.speed);
                            tMut.ReleaseMutex();
                        }
                        else if (callCount % 4 == 2)
                        {
                            tMut.WaitOne();
                            Parent.IsTranstitioning = true;
                            tMut.ReleaseMutex();

                            // Color(1, 0, 0, 255) at remainders 2 and 0 is what the c flag of the
                            // unmute branch recognises.
                            this.currentMinColor = new Color(1, 0, 0, 255);
                            this.currentMaxColor = new Color(1, 0, 0, 255);

                            tMut.WaitOne();
                            this.Parent.ChangeColorTheme(currentMinColor, currentMaxColor, this.speed);
                            tMut.ReleaseMutex();
                        }
                        else if (callCount % 4 == 3)
                        {
                            tMut.WaitOne();
                            Parent.IsTranstitioning = true;
                            tMut.ReleaseMutex();

                            this.currentMinColor = new Color(this.EventColor);
                            this.currentMaxColor = new Color(this.EventColor);

                            tMut.WaitOne();
                            this.Parent.ChangeColorTheme(currentMinColor, currentMaxColor, this.speed);
                            tMut.ReleaseMutex();
                        }
                        else if (callCount % 4 == 0)
                        {
                            tMut.WaitOne();
                            Parent.IsTranstitioning = true;
                            tMut.ReleaseMutex();

                            this.currentMinColor = new Color(1, 0, 0, 255);
                            this.currentMaxColor = new Color(1, 0, 0, 255);

                            tMut.WaitOne();
                            this.Parent.ChangeColorTheme(currentMinColor, currentMaxColor, this.speed);
                            tMut.ReleaseMutex();
                        }
                    }
                }
            }
            else
            {
                Ex.Output("############# UNMUTE #############");
                // Set first, so that later RegisterEvent and PlayEvent calls keep routing here
                // until the done branch clears it.
                this.currentlyUnMuting = true;
                if (this.OldMinColor == null || this.OldMaxColor == null)
                {
                    Ex.Output("Currently UnMuting, AdditionalInfo {2}, OldMinColor: {0}, OldMaxColor: {1}", oldMinColor, OldMaxColor, additionalInfo);
                    callCount = 0;
                    currentlyUnMuting = false;
                    return;
                }

                // One flag for each known step of the sequence. They are tested in the order
                // below, so colors matching several flags take the first matching branch.
                tMut.WaitOne();
                bool a = this.currentMinColor.Equals(new Color(0, 0, 0, 255)) &&
                    this.currentMaxColor.Equals(new Color(0, 0, 0, 255));
                tMut.ReleaseMutex();

                tMut.WaitOne();
                bool b = this.currentMinColor.Equals(new Color((byte)(oldMinColor.R * 2.5),
                         (byte)(oldMinColor.G * 2.5),
                         (byte)(oldMinColor.B * 2.5), 255)) &&
                this.currentMaxColor.Equals(new Color((byte)(oldMaxColor.R * 2.5),
                         (byte)(oldMaxColor.G * 2.5),
                         (byte)(oldMaxColor.B * 2.5), 255));
                tMut.ReleaseMutex();

                tMut.WaitOne();
                bool c = this.currentMinColor.Equals(new Color(1, 0, 0, 255)) ||
                    this.currentMaxColor.Equals(new Color(1, 0, 0, 255));
                tMut.ReleaseMutex();

                tMut.WaitOne();
                bool d = this.currentMinColor.Equals(this.EventColor) &&
                    this.currentMaxColor.Equals(this.EventColor);
                tMut.ReleaseMutex();

                tMut.WaitOne();
                bool done = this.currentMinColor.Equals(this.OldMinColor) &&
                    this.currentMaxColor.Equals(this.OldMaxColor);
                tMut.ReleaseMutex();

                // From any point of the cycle, the path is EventColor, then Color(1, 0, 0, 255),
                // then black, then the saved colors scaled by 2.5, then the saved colors, one step
                // per call. The call after that finds done set.
                if (a)
                {
                    Ex.Output("Transition to old colors dark", true);
                    currentlyUnMuting = true;

                    tMut.WaitOne();
                    Parent.IsTranstitioning = true;
                    tMut.ReleaseMutex();
                    this.currentMinColor = new Color((byte)(this.OldMinColor.R * 2.5),
                         (byte)(this.OldMinColor.G * 2.5),
                         (byte)(this.OldMinColor.B * 2.5), 255);

                    this.currentMaxColor = new Color((byte)(this.OldMaxColor.R * 2.5),
                         (byte)(this.OldMaxColor.G * 2.5),
                         (byte)(this.OldMaxColor.B * 2.5), 255);

                    tMut.WaitOne();
                    Parent.ChangeColorTheme(currentMinColor, currentMaxColor, this.speed);
                    tMut.ReleaseMutex();
                }
                else if (b)
                {
                    Ex.Output("Transition to old colors", true);
                    currentlyUnMuting = true;

                    tMut.WaitOne();
                    Parent.IsTranstitioning = true;
                    tMut.ReleaseMutex();
                    this.currentMinColor = new Color(this.OldMinColor);

                    this.currentMaxColor = new Color(this.OldMaxColor);

                    tMut.WaitOne();
                    Parent.ChangeColorTheme(currentMinColor, currentMaxColor, this.speed);
                    tMut.ReleaseMutex();
                }

                else if (c)
                {
                    Ex.Output("Transition to black", true);
                    currentlyUnMuting = true;

                    tMut.WaitOne();
                    Parent.IsTranstitioning = true;
                    tMut.ReleaseMutex();
                    this.currentMinColor = new Color(0, 0, 0, 255);
                    this.currentMaxColor = new Color(0, 0, 0, 255);

                    tMut.WaitOne();
                    Parent.ChangeColorTheme(currentMinColor, currentMaxColor, this.speed);
                    tMut.ReleaseMutex();
                }

                else if (d)
                {
                    Ex.Output("Transition to dark EventColors", true);
                    currentlyUnMuting = true;

                    tMut.WaitOne();
                    Parent.IsTranstitioning = true;
                    tMut.ReleaseMutex();
                    this.currentMinColor = new Color(1, 0, 0, 255);
                    this.currentMaxColor = new Color(1, 0, 0, 255);

                    tMut.WaitOne();
                    Parent.ChangeColorTheme(currentMinColor, currentMaxColor, this.speed);
                    tMut.ReleaseMutex();
                }

                else if (done)
                {
                    // Ends the unmute and clears the stored event, so further PlayEvent calls do
                    // nothing until a new registration.
                    currentlyUnMuting = false;
                    this.IsPlaying = false;
                    callCount = 0;

                    this.selectedEvent = EventID.EVENT_NOTHING;

                    Ex.Output("done, returning", true);
                    return;
                }
                else
                {
                    // No known step matched, so the theme is left as it is and only callCount
                    // moves.
                    Ex.Output("current Min: {0}, currentMax: {1}", currentMinColor, currentMaxColor);
                }
            }
            // Shared step counter for both branches; the mute cycle keys on its remainder by 4.
            callCount++;
        }

        /// <summary>
        /// Inclusive range test that accepts the bounds in either order. Both (5, 8, 2) and (5, 2,
        /// 8) are true, and with equal bounds only that value passes.
        /// </summary>
        bool ValueIsBetween(int value, int a, int b)
        {
            if (a < b)
            {
                if (value >= a && value <= b)
                    return true;
            }
            else if (a > b)
            {
                if (value <= a && value >= b)
                    return true;
            }
            else if (a == b && (value == a && value == b))
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Argument of the current event. The volume clamp in PlayEvent and the unmute override in
        /// RegisterEvent rewrite it.
        /// </summary>
        int additionalInfo;
        /// <summary>
        /// Step or row counter carried between PlayEvent calls, read by each effect as its
        /// position.
        /// </summary>
        int callCount;
        #region Vars for async Usage
        bool playingBlocked;

        #endregion

        /// <summary>
        /// Exclusive paint bounds for Event_Click_Impulse; minY is also the row where its band
        /// starts.
        /// </summary>
        int minX;
        int maxX;
        int minY;
        int maxY;
        Color currentMinColor;
        Color currentMaxColor;
    }
}
