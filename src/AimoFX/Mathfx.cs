using System;
using System.Windows;

namespace AimoFX
{
	/// <summary>
	/// Interpolation from start to end by a value from 0 to 1, eased as each name says
	/// </summary>
	public static class Mathfx
	{
		public static float Lerp(float start, float end, float value)
		{
			// value is not clamped: 1.5 goes half a span past end.
			return start + (end - start) * value;
		}

		/// <summary>
		/// Eases in and out
		/// </summary>
		public static float Hermite(float start, float end, float value)
		{
			// Smoothstep weighting: value 0.25 maps to 0.15625.
			return Lerp(start, end, value * value * (3f - 2f * value));
		}

		public static Vector Hermite(Vector start, Vector end, float value)
		{
			return new Vector(Hermite((float)start.X, (float)end.X, value), Hermite((float)start.Y, (float)end.Y, value));
		}

		/// <summary>
		/// Eases out
		/// </summary>
		public static float Sinerp(float start, float end, float value)
		{
			// Value 0.5 maps to sin(π/4) ≈ 0.707 of the span.
			return Lerp(start, end, (float)Math.Sin(value * Math.PI * 0.5));
		}

		/// <summary>
		/// Eases out along the square of the sine
		/// </summary>
		public static float SinerpPow(float start, float end, float value)
		{
			// Value 0.5 maps to exactly 0.5.
			return Lerp(start, end, (float)Math.Pow(Math.Sin(value * Math.PI * 0.5), 2));
		}

		/// <summary>
		/// Eases in
		/// </summary>
		public static float Coserp(float start, float end, float value)
		{
			return Lerp(start, end, 1f - (float)Math.Cos(value * Math.PI * 0.5));
		}
	}
}
