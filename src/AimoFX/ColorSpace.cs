namespace AimoFX
{
	/// <summary>
	/// Channel order of a device's LED bytes
	/// </summary>
	public enum ColorSpace
	{
		rgb,
		bgr,
		/// <summary>
		/// ToByte gives four bytes for rgby, the last always 0, and one byte for bri, taken from
		/// red.
		/// </summary>
		rgby,
		bri
	}
}
