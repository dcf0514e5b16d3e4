using System;

namespace AimoFX
{
	/// <summary>
	/// A colour with red, green, blue and alpha channels, each from 0 to 1
	/// </summary>
	public class Color
	{
		public float R { get; set; }
		public float G { get; set; }
		public float B { get; set; }
		public float A { get; set; }

		/// <summary>
		/// Channels from 0 to 255
		/// </summary>
		public Color(byte r, byte g, byte b, byte a) : this(r / 255f, g / 255f, b / 255f, a / 255f) { }

		/// <summary>
		/// Channels from 0 to 1
		/// </summary>
		public Color(float r, float g, float b, float a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>
		/// Copies the channels. other must not be null.
		/// </summary>
		public Color(Color other) : this(other.R, other.G, other.B, other.A) { }

		/// <summary>
		/// Opaque colour from hue, saturation and value, each from 0 to 1
		/// </summary>
		public static Color FromHSV(float h, float s, float v)
		{
			// Wraps hue into [0, 1) and spreads it over six sectors. For h = 1.25 the result is
			// 1.5, so sector is 1 and f is 0.5.
			h = (h - (float)Math.Floor(h)) * 6f;
			int sector = (int)h % 6;
			float f = h - (int)h;
			float p = v * (1f - s);
			float q = v * (1f - s * f);
			float t = v * (1f - s * (1f - f));

			switch (sector)
			{
				case 0: return new Color(v, t, p, 1f);
				case 1: return new Color(q, v, p, 1f);
				case 2: return new Color(p, v, t, 1f);
				case 3: return new Color(p, q, v, 1f);
				case 4: return new Color(t, p, v, 1f);
				default: return new Color(v, p, q, 1f);
			}
		}

		/// <summary>
		/// Hue, saturation and value of the colour, each from 0 to 1
		/// </summary>
		public static void RGB2HSV(Color c, out float h, out float s, out float v)
		{
			float max = Math.Max(c.R, Math.Max(c.G, c.B));
			float delta = max - Math.Min(c.R, Math.Min(c.G, c.B));

			v = max;
			// Black gives s = 0, and any grey (delta 0) gives h = 0.
			s = max > 0 ? delta / max : 0f;
			h = 0f;
			if (delta <= 0)
				return;

			if (max == c.R)
				h = (c.G - c.B) / delta;
			else if (max == c.G)
				h = 2f + (c.B - c.R) / delta;
			else
				h = 4f + (c.R - c.G) / delta;

			// h runs from -1 to 5 in sixths. Negative values from the red sector wrap: -0.5 gives
			// -1/12, then 11/12.
			h /= 6f;
			if (h < 0)
				h += 1f;
		}

		public void RGB2HSV(out float h, out float s, out float v)
		{
			RGB2HSV(this, out h, out s, out v);
		}

		/// <summary>
		/// Mixes two colours, each weighted by its alpha
		/// </summary>
		public static Color BlendByAlpha(Color a, Color b)
		{
			// Channels are not divided by the total alpha, and alpha is capped at 1. Half red plus
			// half black gives R = 0.5, A = 1.
			return new Color(
				a.R * a.A + b.R * b.A,
				a.G * a.A + b.G * b.A,
				a.B * a.A + b.B * b.A,
				Math.Min(1f, a.A + b.A));
		}

		/// <summary>
		/// Raises saturation and value by the given amounts, keeping both from 0 to 1
		/// </summary>
		public Color Saturate(float saturationIncrease, float valueIncrease)
		{
			float h, s, v;
			RGB2HSV(out h, out s, out v);
			Color saturated = FromHSV(h, Clamp(s + saturationIncrease), Clamp(v + valueIncrease));
			// FromHSV always returns opaque, so the original alpha is put back.
			saturated.A = A;
			return saturated;
		}

		private static float Clamp(float value)
		{
			return Math.Max(0f, Math.Min(1f, value));
		}

		public override bool Equals(object obj)
		{
			Color other = obj as Color;
			return other != null && R == other.R && G == other.G && B == other.B && A == other.A;
		}

		public override int GetHashCode()
		{
			return R.GetHashCode() ^ G.GetHashCode() * 3 ^ B.GetHashCode() * 7 ^ A.GetHashCode() * 11;
		}
	}
}
