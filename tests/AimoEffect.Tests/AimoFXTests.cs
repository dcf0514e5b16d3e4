/*
 * Checks the colour, easing and logging rules on small cases worked by hand, so each expected
 * number can be traced through the HSV formulas, the alpha blend or the level filter.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using AimoFX;
using Xunit;

namespace AimoEffect.Tests
{
    /// <summary>
    /// The colour, easing and logging rules the effect rests on
    /// </summary>
    public class AimoFXTests
    {
        static void AssertColor(Color expected, Color actual)
        {
            Assert.Equal(expected.R, actual.R, 3);
            Assert.Equal(expected.G, actual.G, 3);
            Assert.Equal(expected.B, actual.B, 3);
            Assert.Equal(expected.A, actual.A, 3);
        }

        [Fact]
        public void HsvBothWays()
        {
            AssertColor(new Color(1f, 0f, 0f, 1f), Color.FromHSV(0f, 1f, 1f));
            // Hue 0.5 times 6 is 3, which is sector 3 with f = 0. So p = 0 and q = v = 0.5, and
            // (p, q, v) gives (0, 0.5, 0.5).
            AssertColor(new Color(0f, 0.5f, 0.5f, 1f), Color.FromHSV(0.5f, 1f, 0.5f));
            AssertColor(new Color(1f, 0f, 0f, 1f), Color.FromHSV(1f, 1f, 1f));

            float h, s, v;
            // G and B share the max of 0.5. R is tried first and misses, then G matches, so h = (2
            // + (0.5 - 0.25) / 0.25) / 6 = 0.5 and s = 0.25 / 0.5 = 0.5.
            Color.RGB2HSV(new Color(0.25f, 0.5f, 0.5f, 1f), out h, out s, out v);
            Assert.Equal(new[] { 0.5f, 0.5f, 0.5f }, new[] { h, s, v });
            // Max is R, so h = (0 - 0.25) / 0.5 = -0.5, which divided by 6 is -1/12. The negative
            // hue is wrapped by adding 1, giving 11/12.
            new Color(0.5f, 0f, 0.25f, 1f).RGB2HSV(out h, out s, out v);
            Assert.Equal(11f / 12f, h, 4);
            new Color(0.2f, 0.2f, 0.2f, 1f).ToHSV(out h, out s, out v);
            Assert.Equal(new[] { 0f, 0f, 0.2f }, new[] { h, s, v });
        }

        [Fact]
        public void BlendSaturateAndEquals()
        {
            // Each colour is weighted by its own alpha: red is 1 × 0.25, blue is 1 × 0.75, and
            // alpha is min(1, 0.25 + 0.75) = 1.
            AssertColor(new Color(0.25f, 0f, 0.75f, 1f), Color.BlendByAlpha(new Color(1f, 0f, 0f, 0.25f), new Color(0f, 0f, 1f, 0.75f)));

            Color pale = new Color(0.5f, 0.25f, 0.25f, 0.4f);
            // The pale colour is h 0, s 0.5, v 0.5. Adding 0.5 makes s 1, so p and t are 0 and the
            // result is red at v 0.5. Alpha stays 0.4 instead of the 1 that FromHSV sets.
            AssertColor(new Color(0.5f, 0f, 0f, 0.4f), pale.Saturate(0.5f, 0f));
            AssertColor(new Color(1f, 0f, 0f, 0.4f), pale.Saturate(1f, 0.5f));
            AssertColor(pale, pale.Saturate(0f, 0f));

            // The byte constructor divides by 255, so 1 becomes 1/255 and 255 becomes 1. Equals
            // then compares all four floats.
            Assert.Equal(new Color(1, 0, 0, 255), new Color(1 / 255f, 0f, 0f, 1f));
            Assert.NotEqual(new Color(0, 0, 0, 255), new Color(0, 0, 0, 0));
        }

        [Fact]
        public void ColorExToByteForEachColorSpace()
        {
            Color c = new Color(255, 128, 1, 255);
            Assert.Equal(new byte[] { 255, 128, 1 }, c.ToByte(ColorSpace.rgb));
            Assert.Equal(new byte[] { 1, 128, 255 }, c.ToByte(ColorSpace.bgr));
            Assert.Equal(new byte[] { 255, 128, 1, 0 }, c.ToByte(ColorSpace.rgby));
            Assert.Equal(new byte[] { 255 }, c.ToByte(ColorSpace.bri));
            Assert.Throws<ArgumentNullException>(() => ((Color)null).ToByte(ColorSpace.rgb));
        }

        [Fact]
        public void ColorSpaceFromStringAndChannels()
        {
            Assert.Equal(ColorSpace.bgr, "bgr".ToColorSpace());
            Assert.Equal(ColorSpace.rgby, "rgby".ToColorSpace());
            Assert.Equal(ColorSpace.bri, "bri".ToColorSpace());
            Assert.Equal(ColorSpace.rgb, "anything".ToColorSpace());
            Assert.Equal(new[] { 3, 3, 4, 1 }, new[] { ColorSpace.rgb.NumberOfChannels(), ColorSpace.bgr.NumberOfChannels(), ColorSpace.rgby.NumberOfChannels(), ColorSpace.bri.NumberOfChannels() });
        }

        [Fact]
        public void TransitionsReachTheirTarget()
        {
            Color from = Color.FromHSV(0.1f, 1f, 1f);
            Color to = Color.FromHSV(0.3f, 0.6f, 0.8f);

            Color step = from.TransitionTo(to);
            float h, s, v;
            step.ToHSV(out h, out s, out v);
            // One step lands within 1e-4 of these values but not exactly on them, hence the
            // tolerant comparer. Three steps in all must reach the target.
            Assert.Equal(new[] { 0.25f, 0.85f, 0.85f }, new[] { h, s, v }, new FloatComparer());
            for (int i = 0; i < 2; i++)
                step = step.TransitionTo(to);
            AssertColor(to, step);

            var transition = new ColorTransition(from, to);
            Assert.False(transition.IsFinished);
            for (int i = 0; i < 3 && !transition.IsFinished; i++)
                transition.GetNext();
            Assert.True(transition.IsFinished);
            AssertColor(to, transition.GetNext());

            Color dark = Color.FromHSV(0.1f, 1f, 0.1f);
            Color bright = Color.FromHSV(0.1f, 1f, 0.9f);
            dark.TransitionTo(bright).ToHSV(out h, out s, out v);
            Assert.Equal(0.25f, v, 4);
            new ColorTransition(dark, bright).GetNext().ToHSV(out h, out s, out v);
            Assert.Equal(0.25f, v, 4);

            var blobs = new Blobs(Color.FromHSV(0.9f, 1f, 1f), Color.FromHSV(0f, 1f, 1f), 0, 8, 0, 8, 8, new Size(8, 8));
            // colorAtRadius is private, so it is read through reflection. An outer hue from 0.9 to
            // 0.95 means the blend went from 0.9 up toward 1, across the wrap to hue 0, rather
            // than down through 0.5.
            var radii = (Color[])typeof(Blobs).GetField("colorAtRadius", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(blobs);
            radii[radii.Length - 1].ToHSV(out h, out s, out v);
            Assert.InRange(h, 0.9f, 0.95f);
        }

        [Fact]
        public void MathfxEndPoints()
        {
            foreach (Func<float, float, float, float> ease in new Func<float, float, float, float>[] { Mathfx.Lerp, Mathfx.Hermite, Mathfx.Sinerp, Mathfx.SinerpPow, Mathfx.Coserp })
            {
                Assert.Equal(2f, ease(2f, 5f, 0f), 4);
                Assert.Equal(5f, ease(2f, 5f, 1f), 4);
            }
            // At 0.5 Hermite eases by 0.25 × (3 - 1) = 0.5, so halfway between 2 and 5 is 3.5.
            Assert.Equal(3.5f, Mathfx.Hermite(2f, 5f, 0.5f), 4);
            Assert.True(Mathfx.Sinerp(0f, 1f, 0.5f) > 0.5f && Mathfx.Coserp(0f, 1f, 0.5f) < 0.5f);
            Assert.Equal(new Vector(2, 10), Mathfx.Hermite(new Vector(2, 0), new Vector(2, 10), 1f));
        }

        [Fact]
        public void LoggerWritesLinesAtOrAboveItsLevel()
        {
            // With Info as the minimum, the Verbose and Debug lines are dropped and the file holds
            // exactly two lines. The exception is formatted through its ToString, which starts
            // with its type name and message.
            string file = Path.GetTempFileName();
            Logger.Init(file, Logger.Level.Info);
            Logger.Write(Logger.Level.Verbose, "verbose");
            Logger.Write(Logger.Level.Debug, "debug {0}", 1);
            Logger.Write(Logger.Level.Info, "info {0}", 2);
            Logger.Write(Logger.Level.Error, new InvalidOperationException("broken"));

            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("Info: info 2", lines[0]);
            Assert.Contains("Error: System.InvalidOperationException: broken", lines[1]);
        }

        class FloatComparer : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return Math.Abs(a - b) < 1e-4; }
            public int GetHashCode(float f) { return 0; }
        }
    }
}
