namespace UIO
{
	/// <summary>
	/// Spot types, numbered in the order of the .uio data tags in D (IMG  = 1 … BAR  = 11); 0 is no type.
	/// </summary>
	public enum Type
	{
		Image = 1,
		Dummy,
		Text,
		Box,
		Mask,
		MaskOff,
		Control,
		Number,
		Window,
		PatchBar,
		Bar,
	}

	/// <summary>
	/// Bits of a spot's m_attribute.
	/// </summary>
	public static class Attribute
	{
		public enum Control
		{
			Touch = 1,
		}
	}
}
