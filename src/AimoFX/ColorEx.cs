/*
 * Extension methods on Color that write it out as bytes in a chosen channel layout and step one
 * color toward another. TransitionTo converts both colors to HSV through RGB2HSV and moves hue,
 * saturation and value each by one fixed step. A channel within one step of its target snaps onto
 * it. The result is rebuilt with FromHSV, so repeated calls walk from toward to and then stay
 * there.
 */
using System;

namespace AimoFX
{
	public static class ColorEx
	{
		/// <summary>
		/// converts the color to a byte array in the given color space
		/// </summary>
		public static byte[] ToByte(this Color col, ColorSpace colorSpace)
		{
			if (col == null)
				throw new ArgumentNullException("col", "col is null");

			// Channels are scaled from 0..1 to 0..255 and the cast truncates, so R = 0.5 gives
			// 127; rgby appends a zero fourth byte.
			if (colorSpace == ColorSpace.rgby)
				return new byte[] { (byte)(col.R * 255f), (byte)(col.G * 255f), (byte)(col.B * 255f), 0 };

			if (colorSpace == ColorSpace.bgr)
				return new byte[] { (byte)(col.B * 255f), (byte)(col.G * 255f), (byte)(col.R * 255f) };

			if (colorSpace == ColorSpace.bri)
				return new byte[] { (byte)(col.R * 255f) };

			// Any other color space falls back to R, G, B order.
			return new byte[] { (byte)(col.R * 255f), (byte)(col.G * 255f), (byte)(col.B * 255f) };
		}

		/// <summary>
		/// calculates transition color between two colors, like a wave
		/// </summary>
		public static Color TransitionTo(this Color from, Color to, float speed = -1)
		{
			float baseDelta = 0.15f;
			float deltaHue = baseDelta;
			float deltaSat = baseDelta;
			float deltaVal = baseDelta;

			// Speeds above about 6.67 are clamped to 1000/150, which caps each step at 0.15 × 6.67
			// = 1.0.
			if (speed * baseDelta > 1)
			{
				speed = 1000f / 150f;
			}
			
			// The default of -1 leaves each step at 0.15.
			if (speed > 0)
			{
				deltaHue *= speed;
				deltaSat *= speed;
				deltaVal *= speed;
			}
			
			float Hfrom, Sfrom, Vfrom;
			float Hto, Sto, Vto;

			from.RGB2HSV(out Hfrom, out Sfrom, out Vfrom);
			to.RGB2HSV(out Hto, out Sto, out Vto);

			// Each step takes the sign of the gap it has to close.
			if (Hto - Hfrom < 0) deltaHue *= -1;
			if (Sto - Sfrom < 0) deltaSat *= -1;
			if (Vto - Vfrom < 0) deltaVal *= -1;

			// A hue gap over half the circle is crossed the other way round, so hue 0.9 heading to
			// 0.1 steps up past 1 and wraps.
			if (Math.Abs(Hto - Hfrom) > 0.5) deltaHue *= -1;

			// Snapping when within one step lets the hue land exactly on the target instead of
			// overshooting.
			if (Math.Abs(Hfrom - Hto) < Math.Abs(deltaHue))
				Hfrom = Hto;
			else
			{
				Hfrom += deltaHue;
				// Wraps hue past 1 back to 0.01 only when the target isn't within one step below
				// 1; below 0 wraps to 0.99.
				if (Hfrom > 1f && Hto + Math.Abs(deltaHue) < 1)
					Hfrom = 0.01f;
				if (Hfrom < 0f)
					Hfrom = 0.99f;
			}

			if (Math.Abs(Sfrom - Sto) < Math.Abs(deltaSat))
				Sfrom = Sto;
			else
			{
				Sfrom += deltaSat;
				if (Sfrom > 1f)
					Sfrom = 0.01f;
				if (Sfrom < 0f)
					Sfrom = 0.99f;
			}

			if (Math.Abs(Vfrom - Vto) < Math.Abs(deltaVal))
				Vfrom = Vto;
			else
			{
				Vfrom += deltaVal;
				if (Vfrom > 1f)
					Vfrom = 0.01f;
				if (Vfrom < 0f)
					Vfrom = 0.99f;
			}

			return Color.FromHSV(Hfrom, Sfrom, Vfrom);
		}

		public static void ToHSV(this Color c, out float h, out float s, out float v)
		{
			Color.RGB2HSV(new Color(c), out h, out s, out v);
		}

	}
}
