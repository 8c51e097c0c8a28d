namespace Utils
{
	/// <summary>
	/// The CRC-32 of zip archives (reflected polynomial 0xEDB88320).
	/// </summary>
	public class Crc32
	{
		private static readonly uint[] Table = MakeTable ();

		private Crc32 ()
		{
		}

		private static uint[] MakeTable ()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; ++n) {
				uint c = n;
				for (int k = 0; k < 8; ++k) {
					c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
				}
				table [n] = c;
			}
			return table;
		}

		/// <summary>
		/// Returns the CRC-32 of all of src, as stored in a zip entry header.
		/// </summary>
		public static uint Compute (byte[] src)
		{
			uint crc = 0xFFFFFFFF;
			for (int i = 0; i < src.Length; ++i) {
				crc = Table [(crc ^ src [i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFF;
		}
	}
}
