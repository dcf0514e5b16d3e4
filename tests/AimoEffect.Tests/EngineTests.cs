/*
 * Runs the engine on the layouts in Layouts.json with a 48 × 18 frame: InitEngine, then
 * InitDevices, then the rect, point and render queries. Each test calls both setup methods first,
 * because the engine is static and keeps the last devices it laid out.
 */
using System;
using System.Linq;
using System.Windows;
using AimoFX;
using Xunit;

namespace AimoEffect.Tests
{
    /// <summary>
    /// The engine's own rules, on the layouts that ship in Layouts.json
    /// </summary>
    public class EngineTests
    {
        static readonly Size _FRAME = new Size(48, 18);

        static Point[] LedPoints(int pid, int count)
        {
            return Enumerable.Range(0, count).Select(led => Engine.GetLedPoint(led, pid)).ToArray();
        }

        [Fact]
        public void DevicesSideBySideInsideTheFrame()
        {
            Engine.InitEngine(_FRAME, true);
            Engine.InitDevices(new[] { 11815, 12410 }, 2, true);
            Rect mouse = Engine.GetRectOfActualFrame(new[] { "2E27" });
            Rect keyboard = Engine.GetRectOfActualFrame(new[] { "307A" });

            // With a gap of 2, the keyboard must start at least two pixels to the right of the
            // mouse's outline.
            Assert.True(mouse.Right + 2 <= keyboard.Left, "the devices overlap");
            Assert.Equal(Rect.Union(mouse, keyboard), Engine.GetRectOfActualFrame(new[] { "2E27", "307A" }));
            Assert.All(LedPoints(11815, 11).Concat(LedPoints(12410, 120)), p =>
                Assert.True(p.X >= 0 && p.X < _FRAME.Width && p.Y >= 0 && p.Y < _FRAME.Height, p + " is outside the frame"));
        }

        [Fact]
        public void OneDeviceIsScaledToFillTheFrame()
        {
            Engine.InitEngine(_FRAME, true);
            Engine.InitDevices(new[] { 11815 }, 2, true);

            // With one device, gap × (count - 1) is 0. The outline comes out at 6 × 18, so the
            // frame's height sets the scale. 307A, which is not shown, adds nothing to the size.
            Assert.Equal(new Rect(0, 0, 6, 18), Engine.GetRectOfActualFrame(new[] { "2E27" }));
            Assert.Equal(new Size(6, 18), Engine.GetSizeOfActualFrame(new[] { "2E27", "307A" }));
        }

        [Fact]
        public void LedPointsAreTheCentresOfTheLayoutsGrid()
        {
            Engine.InitEngine(_FRAME, true);
            Engine.InitDevices(new[] { 11815 }, 2, true);
            Point[] points = LedPoints(11815, 11);

            // Points are rect centres, so these sit 3 apart in a grid that starts at the frame's
            // corner.
            Assert.Equal(new Point(1.5, 1.5), points[0]);
            Assert.Equal(new Point(4.5, 1.5), points[1]);
            Assert.Equal(new Point(1.5, 4.5), points[2]);
            Assert.Equal(new Point(4.5, 16.5), points[10]);
        }

        [Fact]
        public void NegativePointForAnUnknownLedOrADeviceNotShown()
        {
            Engine.InitEngine(_FRAME, true);
            Engine.InitDevices(new[] { 11815 }, 2, true);

            // 11 is one past the mouse's last LED, and -1 is below the first. 12410 has a layout
            // but is not shown, and 12350 (303E) is not shown either.
            Assert.Equal(new Point(-1, -1), Engine.GetLedPoint(11, 11815));
            Assert.Equal(new Point(-1, -1), Engine.GetLedPoint(-1, 11815));
            Assert.Equal(new Point(-1, -1), Engine.GetLedPoint(0, 12410));
            Assert.Equal(new Point(-1, -1), Engine.GetLedPoint(0, 12350));
        }

        [Fact]
        public void RenderWritesEachLedInItsDevicesColorSpace()
        {
            Engine.InitEngine(_FRAME, true);
            Engine.InitDevices(new[] { 11815, 12410 }, 2, true);
            var frame = new Color[48, 18];
            for (int x = 0; x < 48; x++)
                for (int y = 0; y < 18; y++)
                    frame[x, y] = new Color((byte)(5 * x), (byte)(10 * y), 7, 255);
            Engine.Render(frame, true);

            Point led = Engine.GetLedPoint(10, 11815);
            // Red 5x and green 10y tell which pixel was read. LED 10 at (4.5, 16.5) is truncated
            // to frame[4, 16], giving 20, 160 and 7, plus the rgby fourth byte 0, from offset 40 =
            // 10 × 4.
            Assert.Equal(new byte[] { (byte)(5 * (int)led.X), (byte)(10 * (int)led.Y), 7, 0 }, Engine.GetLedData("2E27").Skip(40));
            led = Engine.GetLedPoint(38, 12410);
            // The keyboard has three bytes per LED, so LED 38 starts at offset 114.
            Assert.Equal(new byte[] { (byte)(5 * (int)led.X), (byte)(10 * (int)led.Y), 7 }, Engine.GetLedData("307A").Skip(38 * 3).Take(3));
            Assert.Throws<ArgumentException>(() => Engine.GetLedData("303E"));
        }
    }
}
