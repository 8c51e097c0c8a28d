/*
 * Supplies the masks for the SO and DO classes. Next builds a 64-bit mask from a shared
 * XorShift128, and Xor applies a mask byte by byte.
 */
using Norterix.YT.Random;

namespace Norterix.YT.Obfuscation
{
	/// <summary>
	/// SO,DO の各クラスが値を隠すのに使うマスク.
	/// </summary>
	internal static class Mask
	{
		private static readonly XorShift128 random_ = new XorShift128();

		/// <summary>新しい64bitのマスクを返す.</summary>
		internal static ulong Next()
		{
			// The lock keeps the two Next calls of one mask from interleaving with another
			// thread's calls.
			lock( random_ ) {
				return ( (ulong)random_.Next() << 32 ) | random_.Next();
			}
		}

		/// <summary>src の各バイトにマスクの8バイトを順に繰り返しXORした新しい配列を返す.</summary>
		internal static byte[] Xor( byte[] src, ulong mask )
		{
			byte[] dst = new byte[src.Length];
			for( int i = 0; i < src.Length; i++ ) {
				// Byte i uses mask byte i mod 8: for i = 9, (9 & 7) << 3 = 8, so bits 8–15 are
				// used.
				dst[i] = (byte)( src[i] ^ ( mask >> ( ( i & 7 ) << 3 ) ) );
			}
			return dst;
		}
	}
}
