/*
 * Drives an animated lighting effect on a 48 by 18 virtual canvas and pushes it to the devices
 * chosen by product IDs. Init must run first: it sets up logging, the engine, the devices, the
 * mutex, the Light and the four event objects that the later calls rely on. Start launches two
 * threads that share a frame queue. EffectThread builds a frame from the base light plus any
 * active events, queues a clone of it and sleeps 33 ms, while RenderThread takes frames off the
 * queue and hands them to Engine.Render. SendEvent, called from outside, starts an event by
 * setting its flag in the playing array, and EffectThread clears that flag once the event's Tick
 * reports it has ended.
 */
namespace AimoEffect
{
    using AimoFX;
    using global::AimoEffect.Events;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class AimoEffect : IAimoEffect
    {
        private byte[] DUMMY = new byte[]{
            255, 000, 000, 000,
            255, 000, 000, 000,
            255, 000, 000, 000,
            255, 000, 000, 000,
            255, 000, 000, 000,
            255, 000, 000, 000,
            255, 000, 000, 000,
            255, 000, 000, 000,
            255, 000, 000, 000,
            255, 000, 000, 000,
            255, 000, 000, 000
        };

        public Rect actualFrameRect;

        public Size actualFrameSize;

        public Size size;

        const int _EVENT_MUTE = 0;
        const int _EVENT_DPI = 1;
        const int _EVENT_TIMEOUT = 2;
        const int _EVENT_APPLICATION_START = 3;
        const int _EVENT_VOLUME = 4;
        const int _EVENT_BASE = 5;
        const int _EVENT_CLICK = 6;
        const int _EVENT_MOUSE = 7;
        const int _EVENT_EASY_SHIFT = 8;
        const int _EVENT_SCROLL = 9;

        const string VERSION = "AimoEffect.V1.3.20180305";

        // CONTROL VARIABLES
        bool bStarted;
        bool bRunning;

        //THREADS
        Thread tEffectThread;
        Thread tRenderThread;
        Mutex tMut;

        float fSpeed;
        private const float _fInternalSpeed = .75f;

        Random rng;

        AimoFX.Color cMax;
        AimoFX.Color cMin;

        /// <summary>
        /// Hand-off point between the two threads; both enqueue and dequeue lock on the queue
        /// itself. EffectThread stops drawing while the queue holds more than five frames, which
        /// keeps the backlog bounded.
        /// </summary>
        Queue<AimoFX.Color[,]> frameBuffer = new Queue<AimoFX.Color[,]>();
        /// <summary>
        /// Working canvas reused across frames and indexed [x, y], with x below 48 and y below 18.
        /// Only clones of it are queued, so drawing the next frame does not alter frames still
        /// waiting to be rendered.
        /// </summary>
        AimoFX.Color[,] frame;
        Light light;

        bool isTranstitioning;
        byte[] ledSetting = new byte[0];
        /// <summary>
        /// Holds one flag per event constant, indexed by the _EVENT values 0 to 9; EffectThread
        /// ticks and draws every event whose flag is set.
        /// </summary>
        bool[] playing = new bool[10];

        public byte[] GetLedSettings
        {
            get { return ledSetting; }
            set { ledSetting = value; }
        }

        /// <summary>
        /// This value serves two purposes: the number of counted frames before the light moves to
        /// its next colour, and the queue depth above which EffectThread stops drawing.
        /// </summary>
        private const int framesTillNextColorTheme = 5;
        private int curentFrame;
        private global::AimoEffect.Events.CircleMuteEvent muteEvent;
        private global::AimoEffect.Events.ClickImpulseEventBouncy clickImpulseEvent;
        private global::AimoEffect.Events.EasyShiftEventBouncy easyShiftEvent;
        private global::AimoEffect.Events.DpiEvent dpiEvent;

        public AimoFX.Color CMax { get { return cMax; } set { cMax = value; } }
        public AimoFX.Color CMin { get { return cMin; } set { cMin = value; } }

        /// <summary>
        /// Gives outside callers access to the transition flag under the mutex. EffectThread writes
        /// IsTranstitioning directly on each pass.
        /// </summary>
        public bool CurrentlyTransitioningColorTheme
        {
            get
            {
                bool ret;
                tMut.WaitOne();
                ret = IsTranstitioning;
                tMut.ReleaseMutex();
                return ret;
            }
            set
            {
                tMut.WaitOne();
                IsTranstitioning = value;
                tMut.ReleaseMutex();
            }
        }

        public bool IsTranstitioning { get { return isTranstitioning; } set { isTranstitioning = value; } }

        /// <summary>
        /// Call this before any member that uses the mutex, the light or the events, because all of
        /// them are created here. A null pids becomes an empty array. Each ID is turned into a
        /// four-digit uppercase hex string, so 418 becomes "01A2", and the engine and the events
        /// receive that form.
        /// </summary>
        public void Init(int[] pids = null, bool pUseOutput = false)
        {
            pids = pids ?? new int[0];
            Ex.bUseOutput = pUseOutput;

            System.Console.WriteLine("Init()");
            // Logging is set up only once per process, so a later Init with a different pUseOutput
            // keeps the first level.
            if (!Logger.Initialized)
            {
                if (pUseOutput)
                    Logger.Init("Aimo_log.txt", Logger.Level.Verbose);
                else
                    Logger.Init("Aimo_log.txt", Logger.Level.Message);
            }
            Logger.Write(AimoFX.Logger.Level.Message, VERSION);

            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect.Init()");
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect.Init({0})", string.Join(",", Array.ConvertAll<int, string>(pids, x => x.ToString("X4"))));
            // Sets the virtual canvas to 48 by 18 cells; the frame array and the per-cell loops in
            // EffectThread take their bounds from it.
            this.size = new System.Windows.Size(48.0, 18.0);

            Engine.InitEngine(this.size, true);
            this.rng = new Random();
            this.tMut = new Mutex();

            Engine.InitDevices(pids, 2, true);
            string[] pidStrings = pids.ToStringArray();
            actualFrameSize = Engine.GetSizeOfActualFrame(pidStrings);
            actualFrameRect = Engine.GetRectOfActualFrame(pidStrings);

            // Sets fSpeed before the light is built and before Start can read it.
            InitSettings();
            light = new Light(this);

            this.frame = new AimoFX.Color[(int)this.size.Width, (int)this.size.Height];

            muteEvent = new global::AimoEffect.Events.CircleMuteEvent(pidStrings);
            clickImpulseEvent = new global::AimoEffect.Events.ClickImpulseEventBouncy(pidStrings);
            easyShiftEvent = new global::AimoEffect.Events.EasyShiftEventBouncy(pidStrings);
            dpiEvent = new global::AimoEffect.Events.DpiEvent(pidStrings);

            Ex.Output("Init Done");
        }

        /// <summary>
        /// Points the effect at a new set of devices while it may be running. The frame geometry,
        /// the light boundaries and every event are refreshed during a single hold of the mutex.
        /// </summary>
        public void UpdatePIDs(int[] pids = null)
        {
            pids = pids ?? new int[0];
            Ex.Output("AimoEffect.UpdatePIDs:: {0}", string.Join(",", Array.ConvertAll<int, string>(pids, x => x.ToString("X4"))));

            Engine.InitDevices(pids, 2, true);

            string[] pidStrings = pids.ToStringArray();

            this.tMut.WaitOne();
            actualFrameSize = Engine.GetSizeOfActualFrame(pidStrings);
            actualFrameRect = Engine.GetRectOfActualFrame(pidStrings);
            light.CalculateBoundaries();

            muteEvent.UpdatePIDs(pidStrings);
            clickImpulseEvent.UpdatePIDs(pidStrings);
            easyShiftEvent.UpdatePIDs(pidStrings);
            dpiEvent.UpdatePIDs(pidStrings);

            this.tMut.ReleaseMutex();
        }

        public void Reset()
        {
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect.Reset()");
        }

        public bool ResetB()
        {
            Reset();
            return true;
        }

        /// <summary>
        /// Marks the base light as playing and launches the effect and render threads, both of
        /// which loop until Stop clears bStarted.
        /// </summary>
        public void Start()
        {
            playing[_EVENT_BASE] = true;
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect.Start()");
            bStarted = true;
            bRunning = true;

            tEffectThread = new Thread(() => EffectThread());
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect:: EffectThread() created");

            tRenderThread = new Thread(() => RenderThread());
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect:: RenderThread() created");

            tEffectThread.Start();
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect:: EffectThread() started");

            tRenderThread.Start();
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect:: RenderThread() started");
        }

        /// <summary>
        /// Clears the base-light flag, then clears both loop flags under the mutex. It then aborts
        /// each thread that is still alive and finally joins any thread that has not yet ended.
        /// </summary>
        public void Stop()
        {
            playing[_EVENT_BASE] = false;
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect.Stop()");

            this.tMut.WaitOne();
            bStarted = false;
            this.tMut.ReleaseMutex();
            this.tMut.WaitOne();
            bRunning = false;
            this.tMut.ReleaseMutex();

            //Wait for effect thread
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect:: Waiting for tRenderThread to join");
            if (tEffectThread.IsAlive)
                tEffectThread.Abort();

            //Wait for render thread
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect:: Waiting for tRenderThread to join");
            if (tRenderThread.IsAlive)
                tRenderThread.Abort();

            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect:: Waiting for tRenderThread to join");
            if (tEffectThread.IsAlive)
                tEffectThread.Join();

            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect:: Waiting for tRenderThread to join");
            if (tRenderThread.IsAlive)
                tRenderThread.Join();
        }

        public bool StopB()
        {
            Stop();
            return true;
        }

        /// <summary>
        /// The speed, brightness and colour-theme setters accept their arguments and return without
        /// changing any state.
        /// </summary>
        public void SetSpeed(byte pSpeed) { }

        public void SetBrightness(byte pBrightness) { }

        public void SetColorTheme(byte pMinR, byte pMinG, byte pMinB, byte pMaxR, byte pMaxG, byte pMaxB, float pSpeed) { }

        public void SetColorTheme(byte pMinR, byte pMinG, byte pMinB, byte pMaxR, byte pMaxG, byte pMaxB) { }

        public void SetColorTheme(AimoFX.Color min, AimoFX.Color max, float pSpeed = 0.5f) { return; }

        /// <summary>
        /// Forwards to SetColorTheme, which returns at once, so the theme does not change.
        /// </summary>
        public void ChangeColorTheme(AimoFX.Color min, AimoFX.Color max, float pSpeed = 0.5f) { SetColorTheme(min, max, pSpeed); }

        /// <summary>
        /// Returns the byte at elementNum when the index is in range, otherwise the array length as
        /// a byte. With three settings, element 5 gives 3; with none loaded, every index gives 0.
        /// </summary>
        public byte GetElement(int elementNum)
        {
            if (elementNum < ledSetting.Length && elementNum >= 0)
                return ledSetting[elementNum];
            return (byte)ledSetting.Length;
        }

        /// <summary>
        /// Copies the engine's LED data for one device, addressed by its four-digit hex ID, into
        /// ledSetting. The mutex is held only around the engine call. On an ArgumentException the
        /// catch releases the mutex and ledSetting keeps its previous contents.
        /// </summary>
        public void InitLedSettings(int pid, int len)
        {
            try
            {
                this.tMut.WaitOne();
                byte[] t = Engine.GetLedData(pid.ToString("X4"));
                this.tMut.ReleaseMutex();
                ledSetting = (byte[])t.Clone();
            }
            catch (ArgumentException e)
            {
                this.tMut.ReleaseMutex();
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Producer loop. Each pass first moves to the next colour theme once five frames have been
        /// counted. Then, only while the queue holds five or fewer frames, it moves the light,
        /// ticks the active events, redraws every cell and queues a copy. A pass that skips drawing
        /// does not sleep, so the loop keeps checking until the render side catches up.
        /// </summary>
        private void EffectThread()
        {
            while (bStarted)
            {
                if (bRunning)
                {
                    if (curentFrame >= framesTillNextColorTheme)
                    {
                        NextColorTheme();
                        curentFrame = 0;
                    }
                    // Copies the light's transition state so outside callers can read it and so
                    // frames drawn mid-transition are not counted toward the next theme.
                    IsTranstitioning = light.IsTransitioning;

                    if (frameBuffer.Count <= framesTillNextColorTheme)
                    {
                        // A pending scroll replaces the regular movement for this pass, because
                        // SendEvent has already shifted the light with MoveBy. With fSpeed at 0.4,
                        // regular movement is 0.4 × 0.75 = 0.3 per frame.
                        if (!playing[_EVENT_SCROLL])
                        {
                            light.MoveLightVivid(this.fSpeed * _fInternalSpeed);
                        }

                        // Tick returns true when an event has run its course, which clears the
                        // event's flag so it is no longer drawn.
                        if (playing[_EVENT_MUTE])
                        {
                            playing[_EVENT_MUTE] = !muteEvent.Tick();
                        }

                        if (playing[_EVENT_DPI])
                        {
                            playing[_EVENT_DPI] = !dpiEvent.Tick();
                        }

                        if (playing[_EVENT_CLICK])
                        {
                            playing[_EVENT_CLICK] = !clickImpulseEvent.Tick();
                            // SendEvent pauses the mute animation when a click or easy shift
                            // starts; once that event ends here, mute resumes if it is still
                            // active.
                            if (playing[_EVENT_MUTE] && !playing[_EVENT_CLICK])
                            {
                                muteEvent.Resume();
                            }
                        }

                        if (playing[_EVENT_EASY_SHIFT])
                        {
                            playing[_EVENT_EASY_SHIFT] = !easyShiftEvent.Tick();
                            if (playing[_EVENT_MUTE] && !playing[_EVENT_EASY_SHIFT])
                            {
                                muteEvent.Resume();
                            }
                        }

                        // Layers are applied in a fixed order: base light, mute, easy shift,
                        // click, then DPI. Each layer receives the colour built so far, so a later
                        // layer can override an earlier one.
                        for (int indexY = 0; indexY < this.size.Height; indexY++)
                        {
                            for (int indexX = 0; indexX < this.size.Width; indexX++)
                            {
                                // Opaque black, used for a cell that no layer colours.
                                AimoFX.Color w = new Color(0, 0, 0, 255);

                                bool changedAtLeastOnce = false;

                                Point p = new Point(indexX, indexY);
                                if (playing[_EVENT_BASE])
                                {
                                    try
                                    {
                                        AimoFX.Color v = new AimoFX.Color(this.light.GetColorAtPoint(new Point(indexX, indexY), this.size));
                                        if (v != null)
                                        {
                                            w = v;
                                            changedAtLeastOnce = true;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Write(Logger.Level.Error, e);
                                    }
                                }

                                // The scroll flag is cleared at the first cell, so a scroll
                                // suppresses regular movement for exactly one pass.
                                if (playing[_EVENT_SCROLL])
                                {
                                    playing[_EVENT_SCROLL] = false;
                                }

                                if (playing[_EVENT_MUTE] == true)
                                {
                                    try
                                    {
                                        AimoFX.Color mute = new Color(muteEvent.GetColorAtPoint(p, w));
                                        if (mute != null)
                                        {
                                            w = mute;
                                            changedAtLeastOnce = true;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Write(Logger.Level.Error, e);
                                    }
                                }

                                if (playing[_EVENT_EASY_SHIFT] == true)
                                {
                                    try
                                    {
                                        AimoFX.Color shift = new Color(easyShiftEvent.GetColorAtPoint(p, w));
                                        if (shift != null)
                                        {
                                            w = shift;
                                            changedAtLeastOnce = true;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Write(Logger.Level.Error, e);
                                    }
                                }

                                if (playing[_EVENT_CLICK])
                                {
                                    try
                                    {
                                        // Unlike the other layers, the click layer also receives
                                        // the light's colour at distance 0.
                                        AimoFX.Color click = new Color(clickImpulseEvent.GetColorAtPoint(p, w, light.GetColorAtDistance(0)));

                                        if (click != null)
                                        {
                                            w = click;
                                            changedAtLeastOnce = true;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Write(Logger.Level.Error, e);
                                    }
                                }

                                if (playing[_EVENT_DPI] == true)
                                {
                                    try
                                    {
                                        AimoFX.Color dpiFrame = new Color(dpiEvent.GetColorAtPoint(p, w));
                                        if (dpiFrame != null)
                                        {
                                            w = dpiFrame;
                                            changedAtLeastOnce = true;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Write(Logger.Level.Error, e);
                                    }
                                }

                                // A cell that no layer changed keeps its previous value; it gets
                                // the black fallback only while it is still empty, which is on the
                                // first frame.
                                if (changedAtLeastOnce || this.frame[indexX, indexY] == null)
                                {
                                    this.frame[indexX, indexY] = w;
                                }
                            }
                        }

                        // Frames drawn during a colour transition do not count toward the next
                        // theme, so each theme shows for five frames after its transition ends.
                        if (!IsTranstitioning)
                            curentFrame++;
                        lock (this.frameBuffer)
                            this.frameBuffer.Enqueue((AimoFX.Color[,])this.frame.Clone());

                        // Gives about 30 frames a second while the queue has room.
                        Thread.Sleep(33);
                    }
                }
            }
        }

        public void UpdateMuteSpeed(float newSpeed = 0, int direction = 0)
        {
            muteEvent.UpdateSpeed(newSpeed, direction);
        }

        /// <summary>
        /// Entry point for outside events. eventNum selects one of the _EVENT constants: scroll,
        /// click, DPI, easy shift and mute are handled, and any other value is ignored. The meaning
        /// of additionalInfo depends on the case: for scroll it goes to MoveBy, click and easy
        /// shift pass it on, and DPI and mute treat any nonzero value as true. The colour bytes are
        /// used only for DPI, as an opaque colour.
        /// </summary>
        public void SendEvent(byte eventNum, int additionalInfo, byte speed, int PID, byte eventColorRed, byte eventColorGreen,  byte eventColorBlue)
        {
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect.SendEvent({0}, {1}, {2}, {3}, {4}, {5}, {6}", eventNum, additionalInfo, speed, PID, eventColorRed, eventColorGreen, eventColorBlue);

            switch (eventNum)
            {
                case _EVENT_SCROLL:
                    playing[_EVENT_SCROLL] = true;
                    light.MoveBy(additionalInfo);
                    break;
                case _EVENT_CLICK:
                    if (playing[_EVENT_MUTE])
                        muteEvent.Pause();
                    clickImpulseEvent.SendClick(additionalInfo, PID);
                    playing[_EVENT_CLICK] = true;
                    break;
                case _EVENT_DPI:
                    dpiEvent.Call(new AimoFX.Color(eventColorRed, eventColorGreen, eventColorBlue, 255), Convert.ToBoolean(additionalInfo));
                    playing[_EVENT_DPI] = true;
                    break;
                case _EVENT_EASY_SHIFT:
                    if (playing[_EVENT_MUTE])
                        muteEvent.Pause();
                    easyShiftEvent.Call(additionalInfo, PID, speed);
                    playing[_EVENT_EASY_SHIFT] = true;
                    break;
                case _EVENT_MUTE:
                    muteEvent.Call(Convert.ToBoolean(additionalInfo));
                    playing[_EVENT_MUTE] = true;
                    break;
                default:
                    break;
            }
        }

        

        /// <summary>
        /// Consumer loop: takes the oldest queued frame, if there is one, renders it and sleeps 34
        /// ms. That is slightly slower than the 33 ms producer, and the producer's queue cap keeps
        /// the backlog bounded.
        /// </summary>
        private void RenderThread()
        {
            while (bStarted)
            {
                if (bRunning)
                {
                    if (frameBuffer.Count > 0)
                    {
                        AimoFX.Color[,] f;
                        lock (frameBuffer)
                            f = frameBuffer.Dequeue();
                        if (f != null)
                            Engine.Render(f, true);
                    }

                    Thread.Sleep(34); //30 fps
                }
            }
        }

        /// <summary>
        /// Moves the light to its next colour; EffectThread calls this every five counted frames.
        /// </summary>
        private void NextColorTheme()
        {
            light.NextColor();
        }

        /// <summary>
        /// Sets the base movement speed, which EffectThread scales by 0.75 before moving the light.
        /// </summary>
        private void InitSettings()
        {
            Logger.Write(AimoFX.Logger.Level.Debug, "AimoEffect.InitSettings()");
            this.fSpeed = 0.4f;

        }
        
    }
}
