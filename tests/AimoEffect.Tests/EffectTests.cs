/*
 * Drives a real AimoEffect the way the host does. Run starts it, the job sends events or changes
 * devices, and Leds reads the rendered bytes back one at a time. Since the LEDs keep changing
 * after Start, checks poll until a condition holds or a timeout passes. Console output is captured
 * to read the values the effect prints. The last tests work on the event classes directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AimoFX;
using Xunit;

namespace AimoEffect.Tests
{
    /// <summary>
    /// The jobs of the console program and the host, through AimoEffect as Program.cs joins it, and the event classes beside it
    /// </summary>
    public class EffectTests
    {
        /// <summary>
        /// 11815 and 12410 are 2E27 and 307A in hex, the keys that the engine and its messages use.
        /// </summary>
        const int _MOUSE = 11815;
        const int _KEYBOARD = 12410;
        const int _TIMEOUT_MS = 5000;

        /// <summary>
        /// Stop and Reset run in finally and must both return true, so every test leaves the effect
        /// stopped even when the job's assertion fails.
        /// </summary>
        static void Run(int[] pids, Action<AimoEffect> job)
        {
            var effect = new AimoEffect();
            effect.Init(pids, false);
            effect.Start();
            try
            {
                job(effect);
            }
            finally
            {
                Assert.True(effect.StopB());
                Assert.True(effect.ResetB());
            }
        }

        /// <summary>
        /// The bytes last rendered for a device, read as the host reads them
        /// </summary>
        static byte[] Leds(AimoEffect effect, int pid)
        {
            // InitLedSettings selects the device whose bytes GetLedSettings and GetElement then
            // expose, and the byte count is taken from there.
            effect.InitLedSettings(pid, 0);
            var bytes = new byte[effect.GetLedSettings.Length];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = effect.GetElement(i);
            return bytes;
        }

        /// <summary>
        /// Checks every 5 ms until the deadline, then once more, so a condition that turns true at
        /// the last moment still counts.
        /// </summary>
        static bool Poll(Func<bool> condition, int timeoutMs = _TIMEOUT_MS)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(5);
            }
            return condition();
        }

        /// <summary>
        /// The light alone shows colours of value 0.5 at most: any byte above 127 comes from an event
        /// </summary>
        static bool Bright(AimoEffect effect)
        {
            return Leds(effect, _MOUSE).Any(b => b > 127);
        }

        static void WaitForLight(AimoEffect effect)
        {
            Assert.True(Poll(() => Leds(effect, _MOUSE).Any(b => b > 0)), "the light never reached the mouse's LEDs");
        }

        /// <summary>
        /// First waits for the event to fade, then requires it to stay faded for a full second, so
        /// a ring that starts again fails.
        /// </summary>
        static void AssertStaysDark(AimoEffect effect)
        {
            Assert.True(Poll(() => !Bright(effect)), "the event never ended");
            Assert.False(Poll(() => Bright(effect), 1000), "the event came back");
        }

        static string CaptureConsole(Action action)
        {
            var original = Console.Out;
            var output = new StringWriter();
            // The Synchronized wrapper keeps writes from several threads from mixing within one
            // call. The original writer comes back in finally even if the action throws.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return output.ToString();
        }

        static float Hue(byte[] leds, int led)
        {
            float h, s, v;
            // The mouse has four bytes per LED, and the first three are red, green and blue. Alpha
            // 255 keeps the colour opaque.
            Color.RGB2HSV(new Color(leds[4 * led], leds[4 * led + 1], leds[4 * led + 2], 255), out h, out s, out v);
            return h;
        }

        static float HueDistance(float a, float b)
        {
            // Measures distance around the hue circle. For 0.95 and 1.05 it is 0.1 % 1 = 0.1. For
            // 0.9 and 0.05 the difference is 0.85, and 1 - 0.85 = 0.15. So a target hue above 1
            // needs no wrapping first.
            float d = Math.Abs(a - b) % 1f;
            return Math.Min(d, 1f - d);
        }

        [Fact]
        public void LightLightsTheMouseAndMoves()
        {
            Run(new[] { _MOUSE }, effect =>
            {
                WaitForLight(effect);
                var first = Leds(effect, _MOUSE);

                Assert.Equal(11 * 4, first.Length);
                Assert.All(Enumerable.Range(0, 11), led => Assert.Equal(0, first[4 * led + 3]));
                Assert.True(Poll(() => !Leds(effect, _MOUSE).SequenceEqual(first)), "the LEDs never changed");
                Assert.Contains("Max Distance: 51.26", CaptureConsole(() => effect.UpdatePIDs(new[] { _MOUSE })));
            });
        }

        [Fact]
        public void UpdatePIDsShowsTheDevicesOfEachKey()
        {
            Run(new[] { _MOUSE }, effect =>
            {
                effect.UpdatePIDs(new[] { _MOUSE, _KEYBOARD });
                Assert.True(Poll(() => Leds(effect, _KEYBOARD).Any(b => b > 0)));
                Assert.Equal(44, Leds(effect, _MOUSE).Length);
                Assert.Equal(120 * 3, Leds(effect, _KEYBOARD).Length);

                effect.UpdatePIDs(new[] { _KEYBOARD });
                // A device dropped by UpdatePIDs is reported on the console rather than thrown out
                // of InitLedSettings.
                Assert.Contains("Device 2E27 is not shown", CaptureConsole(() => effect.InitLedSettings(_MOUSE, 44)));

                effect.UpdatePIDs(new[] { _MOUSE });
                Assert.Contains("Device 307A is not shown", CaptureConsole(() => effect.InitLedSettings(_KEYBOARD, 360)));
                WaitForLight(effect);
            });
        }

        [Fact]
        public void InitAndUpdatePIDsWithoutPids()
        {
            // Both Init and UpdatePIDs must accept null for the PIDs, and a later list with the
            // mouse must still light it.
            Run(null, effect =>
            {
                effect.UpdatePIDs(null);
                effect.UpdatePIDs(new[] { _MOUSE });
                WaitForLight(effect);
            });
        }

        [Fact]
        public void MuteRingPulsesUntilUnmuted()
        {
            Run(new[] { _MOUSE }, effect =>
            {
                WaitForLight(effect);
                // Event 0 with 1 starts the mute ring and with 0 ends it. Only brightness is
                // checked here, not colour.
                effect.SendEvent(0, 1, 5, 0, 255, 0, 0);
                Assert.True(Poll(() => Bright(effect)), "no red ring while muted");

                effect.SendEvent(0, 0, 5, 0, 255, 0, 0);
                AssertStaysDark(effect);
            });
        }

        [Fact]
        public void MuteSpeedStepsUpAndDown()
        {
            Run(new[] { _MOUSE }, effect =>
            {
                // Each call moves the mute speed by 0.05, from 0.6 up to 0.65 and back.
                Assert.Contains("Speed updated to 0.65", CaptureConsole(() => effect.UpdateMuteSpeed(0, 1)));
                Assert.Contains("Speed updated to 0.6", CaptureConsole(() => effect.UpdateMuteSpeed(0, -1)));
            });
        }

        [Fact]
        public void ScrollMovesAndRotatesTheLight()
        {
            Run(new[] { _MOUSE }, effect =>
            {
                WaitForLight(effect);
                var output = CaptureConsole(() =>
                {
                    effect.SendEvent(9, 1, 5, _MOUSE, 255, 0, 0);
                    effect.SendEvent(9, -1, 5, _MOUSE, 255, 0, 0);
                    effect.SendEvent(9, -3, 0, 0, 0, 0, 0);
                    effect.SendEvent(9, 3, 0, 0, 0, 0, 0);
                });

                // 0.2617 is π/12, or 15 degrees. It must appear with both signs, one for each
                // scroll direction.
                Assert.Contains("Radian Angle: -0.2617", output);
                Assert.Contains("Radian Angle: 0.2617", output);
                var scroll = new Events.ScrollEvent(new Size(48, 18));
                scroll.SendScroll(-1);
                Assert.Equal(new Point(5, 4), scroll.GetNewPoint(new Point(5, 5)));
                var after = Leds(effect, _MOUSE);
                Assert.True(Poll(() => !Leds(effect, _MOUSE).SequenceEqual(after)), "the light stopped");
            });
        }

        [Fact]
        public void ClickRingTakesTheLightsComplementaryHue()
        {
            Run(new[] { _MOUSE }, effect =>
            {
                WaitForLight(effect);
                // light is private and read through reflection, so the expected ring hue can be
                // taken from the light's own colour at distance 0 plus 0.5, its complement.
                var light = (Light)typeof(AimoEffect).GetField("light", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(effect);
                float h, s, v;

                Assert.True(Poll(() =>
                {
                    // The click is sent again on each poll, so every check follows a fresh click.
                    // Any one of the 11 LEDs within 0.08 of the complementary hue passes.
                    effect.SendEvent(6, 4, 5, _MOUSE, 255, 0, 0);
                    light.GetColorAtDistance(0).ToHSV(out h, out s, out v);
                    var leds = Leds(effect, _MOUSE);
                    return Enumerable.Range(0, 11).Any(led => HueDistance(Hue(leds, led), h + 0.5f) < 0.08f);
                }), "no LED took the click ring's colour");
            });
        }

        [Fact]
        public void EasyShiftRingGrowsWhilePressedAndRetreats()
        {
            Run(new[] { _MOUSE }, effect =>
            {
                WaitForLight(effect);
                effect.SendEvent(8, 4, 1, _MOUSE, 0, 0, 0);
                Assert.True(Poll(() => Bright(effect)), "no ring while pressed");

                effect.SendEvent(8, 4, 0, _MOUSE, 0, 0, 0);
                AssertStaysDark(effect);
            });
        }

        [Fact]
        public void DpiRingGrowsOutAndShrinksIn()
        {
            Run(new[] { _MOUSE }, effect =>
            {
                WaitForLight(effect);
                foreach (int up in new[] { 1, 0 })
                {
                    effect.SendEvent(1, up, 0, 0, 0, 0, 255);
                    // i % 4 == 2 picks the blue byte of each LED. The ring must show and then fade
                    // once for up = 1 and once for up = 0.
                    Assert.True(Poll(() => Leds(effect, _MOUSE).Where((b, i) => i % 4 == 2).Any(b => b > 127)), "no blue ring");
                    AssertStaysDark(effect);
                }

                var dpi = new Events.DpiEvent(new[] { "2E27" });
                var black = new Color(0f, 0f, 0f, 1f);
                dpi.Call(new Color(0f, 0f, 1f, 1f), true);
                // Right after Call, GetColorAtPoint at (40, 17) must return the default colour
                // itself, the same instance and not a copy.
                Assert.Same(black, dpi.GetColorAtPoint(new Point(40, 17), black));
            });
        }

        [Fact]
        public void StopEndsRendering()
        {
            var effect = new AimoEffect();
            effect.Init(new[] { _MOUSE }, false);
            effect.Start();
            WaitForLight(effect);

            Assert.True(effect.StopB());
            Assert.True(effect.ResetB());
            var last = Leds(effect, _MOUSE);
            // After Stop the bytes must stay unchanged for 500 ms. UpdatePIDs on another task must
            // also finish in time, which it cannot do while the effect still holds its mutex.
            Assert.False(Poll(() => !Leds(effect, _MOUSE).SequenceEqual(last), 500), "rendering went on");
            Assert.True(Task.Run(() => effect.UpdatePIDs(new[] { _MOUSE })).Wait(_TIMEOUT_MS), "Stop kept the mutex");
        }

        [Fact]
        public void LedDataOfADeviceNotShownOrOutOfRange()
        {
            Run(new[] { _MOUSE }, effect =>
            {
                WaitForLight(effect);

                // A fetch for a device that is not shown must print the error and leave the mutex
                // free, as the UpdatePIDs on another task shows.
                Assert.Contains("Device 307A is not shown", CaptureConsole(() => effect.InitLedSettings(_KEYBOARD, 360)));
                Assert.True(Task.Run(() => effect.UpdatePIDs(new[] { _MOUSE })).Wait(_TIMEOUT_MS), "the failed fetch kept the mutex");
                // An index past either end returns 44 rather than throwing.
                Assert.Equal(44, effect.GetElement(44));
                Assert.Equal(44, effect.GetElement(-1));
            });
        }

        [Fact]
        public void LibMuteEventFadesFromColourAndBackToColour()
        {
            var mute = new MuteEvent();
            for (int i = 0; i < 20; i++)
                mute.Tick();
            mute.Play(true);
            Assert.Equal(MuteEvent._COLOR, mute.GetStatus());

            for (int i = 0; i < 11; i++)
                mute.Tick();
            mute.Play(false);
            mute.Tick();
            mute.Tick();
            Assert.Equal(MuteEvent._BLACK_TO_COLOR, mute.GetStatus());
        }

        [Fact]
        public void EventSystemStartsEachEventAfresh()
        {
            var parent = new AimoEffect { CMin = new Color(0.2f, 0f, 0f, 1f), CMax = new Color(0.5f, 0f, 0f, 1f) };
            var events = new EventSystem(parent, new Size(48, 18), 0, 48, 0, 18) { Speed = 1 };
            var frame = new Color[48, 18];

            events.RegisterEvent(EventSystem.EventID.EVENT_DPI, 1, frame);
            events.RegisterEvent(EventSystem.EventID.EVENT_VOLUME, 50, frame);
            for (int i = 0; i < 3; i++)
                events.PlayEvent();

            // After 400 ms PlayEvent must find nothing playing. A new DPI event must then paint
            // the frame's corner with the parent's CMin and carry nothing over from the earlier
            // run.
            Thread.Sleep(400);
            events.PlayEvent();
            Assert.False(events.IsPlaying);
            events.RegisterEvent(EventSystem.EventID.EVENT_DPI, 1, frame);
            Assert.Equal(parent.CMin, frame[0, 17]);
        }
    }
}
