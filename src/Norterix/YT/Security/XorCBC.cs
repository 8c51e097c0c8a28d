/*
 * Scrambles a byte range with an XOR-and-rotate chaining scheme keyed by a password and a per-call
 * random block, and reverses it with an integrity check. Encrypt copies the data into a buffer
 * rounded up to whole 16-byte blocks and transforms the blocks front to back. It then appends a
 * 28-byte trailer: four random words, the version, an FNV1 checksum of the plaintext and the
 * plaintext length. Decrypt reads that trailer from the end, undoes the blocks back to front
 * inside the caller's buffer, and returns the recovered bytes only when their checksum matches.
 * Both sides derive the same four seed words from the password.
 */
using System;

namespace Norterix.YT.Security
{
	/// <summary>
	/// XorCBC クラス.
	/// </summary>
	/// <remarks>
	/// XorCBCアルゴリズムによるXORベースのデータ保護機能の簡易版です。
	/// </remarks>
	public class XorCBC
	{
		private const uint Version = 1;
		/// <summary>
		/// Shared generator that supplies the four random words for every Encrypt call.
		/// </summary>
		private static readonly YT.Random.XorShift128 random_ = new YT.Random.XorShift128();

		/// <summary>コンストラクタ.static メンバだけでクラスを構成しているのでプライベートにしてインスタンスを作らせない.</summary>
		private XorCBC()
		{
		}

		/// <summary>
		/// ByteArray で渡されたデータをXorCBCアルゴリズムで暗号化して ByteArray で返す.
		/// </summary>
		/// <param name="src">暗号対象.</param>
		/// <param name="password">暗号処理に使用するパスワード.</param>
		/// <returns>暗号化された ByteArray.エラーの場合はnullを返す.</returns>
		/// <remarks>
		/// XorCBCアルゴリズムによるXORベースのデータ保護機能の簡易版です.
		/// </remarks>
		public static byte[] Encrypt( byte[] src, byte[] password )
		{
			return Encrypt( src, 0, src.Length, password );
		}

		/// <summary>
		/// ByteArray で渡されたデータをXorCBCアルゴリズムで暗号化して ByteArray で返す.
		/// </summary>
		/// <param name="src">暗号化対象.</param>
		/// <param name="srcOfs">暗号化対象のオフセット.</param>
		/// <param name="srcSize">暗号化するデータサイズ.</param>
		/// <param name="password">暗号処理に使用するパスワード.</param>
		/// <returns>暗号化された ByteArray.エラーの場合はnullを返す.</returns>
		/// <remarks>
		/// XorCBCアルゴリズムによるXORベースのデータ保護機能の簡易版です.
		/// </remarks>
		public static byte[] Encrypt( byte[] src, int srcOfs, int srcSize, byte[] password )
		{
			if( src == null ) {
				throw new ArgumentNullException( "AES.Encrypt error. src is null." );
			}
			if( srcOfs < 0 ) {
				throw new ArgumentNullException( "AES.Encrypt error. srcOfs = " + srcOfs + "." );
			}
			if( srcSize <= 0 ) {
				throw new ArgumentNullException( "AES.Encrypt error. srcSize = " + srcSize + "." );
			}
			if( srcOfs + srcSize > src.Length ) {
				throw new ArgumentException( "AES.Encrypt error. srcOfs = " + srcOfs + ". srcSize = " + srcSize + ". src.Length = " + src.Length + "." );
			}
			if( password == null ) {
				throw new ArgumentNullException( "AES.Encrypt error. key is null." );
			}
			if( password.Length != 16 && password.Length != 24 && password.Length != 32 ) {
				throw new ArgumentException( "AES.Encrypt error. illegal password length = " + password.Length + "." );
			}


			uint checksum = 0;
			// decBlocks holds the byte length of the plaintext, not a block count. It is stored in
			// the trailer so that Decrypt can cut off the zero fill.
			uint decBlocks = (uint)srcSize;
			uint blocks = 1;

			byte[] dst = null; // 出力バッファ
			checksum = FNV1.Compute( src, srcOfs, srcSize );
            if (decBlocks > 0)
            {
				// Rounds up to whole 16-byte blocks. For example, srcSize 20 gives (20+15)>>4 = 2
				// blocks and an output of 2*16+28 = 60 bytes, while srcSize 16 gives 1 block and
				// 44 bytes.
				blocks = ( decBlocks + (16-1) ) >> 4;
            }
			else
            {
				blocks = 1;
            }
			uint encBlocks = (uint)(blocks << 4);
			encBlocks += (16*1 + 12); // 16byte*1ヘッダ, 12byteフッタ
			dst = new byte[encBlocks];

			// Bytes past srcSize in the last block stay zero, and the block transform treats them
			// as ordinary data.
			System.Array.Copy( src, srcOfs, dst, 0, srcSize );

			uint[] random = new uint[4];
			for( int i = 0; i < 4; i++ ) {
				random[i] = random_.Next();
			}

			uint[] seed = new uint[4];
			int passwdOfs = 0;
			// The password splits into four equal slices of 4, 6 or 8 bytes for lengths 16, 24 or
			// 32. Each slice is hashed by FNV1.Compute into one seed word, which is applied to the
			// word at the same position in every block.
			int passwdStep = password.Length / 4;
			for( int i = 0; i < 4; i++ ) {
				seed[i] = FNV1.Compute( password, passwdOfs, passwdStep );
				passwdOfs += passwdStep;
			}

			byte[] dst_src = dst;
			int dst_cursor = 0;

			uint[] lhs = random;
			int lcursor = 0;
			// In the first block, each little-endian word is XORed with one random word and its
			// seed word, then rotated left by 7 bits.
			for( int j = 0; j < 4; j++ ) {
				uint w = ( (uint)dst_src[dst_cursor+0] )
				       | ( (uint)dst_src[dst_cursor+1] <<  8 )
				       | ( (uint)dst_src[dst_cursor+2] << 16 )
				       | ( (uint)dst_src[dst_cursor+3] << 24 )
				       ;
				w ^= lhs[lcursor++];
				w ^= seed[j];
				w = ( ( w <<  7 ) & 0xffffff80 )
				  | ( ( w >> 25 ) & 0x0000007f )
				  ;
				dst_src[dst_cursor++] = (byte)( ( w >>  0 ) & 0xff );
				dst_src[dst_cursor++] = (byte)( ( w >>  8 ) & 0xff );
				dst_src[dst_cursor++] = (byte)( ( w >> 16 ) & 0xff );
				dst_src[dst_cursor++] = (byte)( ( w >> 24 ) & 0xff );
			}

			// lhs_src trails dst_cursor by 16 bytes, so each later word is XORed with the same
			// word of the block just transformed. Because of this chaining, Decrypt must run back
			// to front.
			byte[] lhs_src = dst;
			int lhs_cursor = 0;
			for( int i = 1; i < blocks; i++ ) {
				for( int j = 0; j < 4; j++ ) {
					uint w = ( (uint)dst_src[dst_cursor+0] )
					       | ( (uint)dst_src[dst_cursor+1] <<  8 )
					       | ( (uint)dst_src[dst_cursor+2] << 16 )
					       | ( (uint)dst_src[dst_cursor+3] << 24 )
					       ;
					uint llhs = ( (uint)lhs_src[lhs_cursor++] )
						     | ( (uint)lhs_src[lhs_cursor++] <<  8 )
						     | ( (uint)lhs_src[lhs_cursor++] << 16 )
						     | ( (uint)lhs_src[lhs_cursor++] << 24 )
						     ;
					w ^= llhs;
					w ^= seed[j];
					w = ( ( w <<  7 ) & 0xffffff80 )
					  | ( ( w >> 25 ) & 0x0000007f )
					  ;
					dst_src[dst_cursor++] = (byte)( ( w >>  0 ) & 0xff );
					dst_src[dst_cursor++] = (byte)( ( w >>  8 ) & 0xff );
					dst_src[dst_cursor++] = (byte)( ( w >> 16 ) & 0xff );
					dst_src[dst_cursor++] = (byte)( ( w >> 24 ) & 0xff );
				}
			}

			// The trailer starts at offset blocks*16. It holds the four random words, Version, the
			// checksum and the plaintext length, each as four little-endian bytes, and its 28
			// bytes fill dst exactly.
			for( int i = 0; i < 4; i++ ) {
				dst_src[dst_cursor++] = (byte)( ( random[i] >>  0 ) & 0xff );
				dst_src[dst_cursor++] = (byte)( ( random[i] >>  8 ) & 0xff );
				dst_src[dst_cursor++] = (byte)( ( random[i] >> 16 ) & 0xff );
				dst_src[dst_cursor++] = (byte)( ( random[i] >> 24 ) & 0xff );
			}
			dst_src[dst_cursor++] = (byte)( ( Version >>  0 ) & 0xff );
			dst_src[dst_cursor++] = (byte)( ( Version >>  8 ) & 0xff );
			dst_src[dst_cursor++] = (byte)( ( Version >> 16 ) & 0xff );
			dst_src[dst_cursor++] = (byte)( ( Version >> 24 ) & 0xff );
			dst_src[dst_cursor++] = (byte)( ( checksum >>  0 ) & 0xff );
			dst_src[dst_cursor++] = (byte)( ( checksum >>  8 ) & 0xff );
			dst_src[dst_cursor++] = (byte)( ( checksum >> 16 ) & 0xff );
			dst_src[dst_cursor++] = (byte)( ( checksum >> 24 ) & 0xff );
			dst_src[dst_cursor++] = (byte)( ( decBlocks >>  0 ) & 0xff );
			dst_src[dst_cursor++] = (byte)( ( decBlocks >>  8 ) & 0xff );
			dst_src[dst_cursor++] = (byte)( ( decBlocks >> 16 ) & 0xff );
			dst_src[dst_cursor++] = (byte)( ( decBlocks >> 24 ) & 0xff );

			return dst;
		}

		/// <summary>
		/// Encryptで暗号化されたByteArrayをXorCBCアルゴリズムで復号して ByteArray で返す.
		/// </summary>
		/// <param name="src">復号対象.</param>
		/// <param name="password">復号処理に使用するパスワード.</param>
		/// <returns>復号された ByteArray.エラーの場合はnullを返す.</returns>
		/// <remarks>
		/// XorCBCアルゴリズムによるXORベースのデータ保護機能の簡易版です.
		/// </remarks>
		public static byte[] Decrypt( byte[] src, byte[] password )
		{
			return Decrypt( src, 0, src.Length, password );
		}

		/// <summary>
		/// Encryptで暗号化されたByteArrayをXorCBCアルゴリズムで復号して ByteArray で返す.
		/// </summary>
		/// <param name="src">暗号化対象.</param>
		/// <param name="srcOfs">暗号化対象のオフセット.</param>
		/// <param name="srcSize">暗号化するデータサイズ.</param>
		/// <param name="password">復号処理に使用するパスワード.</param>
		/// <returns>復号された ByteArray.エラーの場合はnullを返す.</returns>
		/// <remarks>
		/// XorCBCアルゴリズムによるXORベースのデータ保護機能の簡易版です.
		/// </remarks>
		public static byte[] Decrypt( byte[] src, int srcOfs, int srcSize, byte[] password )
		{
			if( src == null ) {
				throw new ArgumentNullException( "AES.Decrypt error. src is null." );
			}
			if( srcOfs < 0 ) {
				throw new ArgumentNullException( "AES.Decrypt error. srcOfs = " + srcOfs + "." );
			}
			// The 28-byte trailer must fit, so a shorter range throws before any byte is read.
			if( srcSize < 16 + 12 ) { // 16byte*1ヘッダ, 12byteフッタ
				throw new ArgumentNullException( "AES.Decrypt error. srcSize = " + srcSize + "." );
			}
			if( srcOfs + srcSize > src.Length ) {
				throw new ArgumentException( "AES.Decrypt error. srcOfs = " + srcOfs + ". srcSize = " + srcSize + ". src.Length = " + src.Length + "." );
			}
			if( password == null ) {
				throw new ArgumentNullException( "AES.Decrypt error. key is null." );
			}
			if( password.Length != 16 && password.Length != 24 && password.Length != 32 ) {
				throw new ArgumentException( "AES.Decrypt error. illegal password length = " + password.Length + "." );
			}

			byte[] dec = null; // 復号バッファ

			uint[] random = new uint[4];
			uint version = 0;
			uint checksum = 0;
			uint keysum = 0;
			uint encBlocks = 0;

			byte[] dst_src = src;
			// The trailer is read from the last 28 bytes of the range, in the same order Encrypt
			// wrote it.
			int dst_cursor = srcOfs + srcSize - (16 + 12); // 16byte*1ヘッダ, 12byteフッタ
			for( int i = 0; i < 4; i++ ) {
				random[i] = ( (uint)dst_src[dst_cursor++] ) |
				            ( (uint)dst_src[dst_cursor++] <<  8 ) |
				            ( (uint)dst_src[dst_cursor++] << 16 ) |
				            ( (uint)dst_src[dst_cursor++] << 24 );
			}
			version = ( (uint)dst_src[dst_cursor++] ) |
			          ( (uint)dst_src[dst_cursor++] <<  8 ) |
			          ( (uint)dst_src[dst_cursor++] << 16 ) |
			          ( (uint)dst_src[dst_cursor++] << 24 );
			// keysum is the checksum stored by Encrypt, and encBlocks read next is the plaintext
			// byte length.
			keysum = ( (uint)dst_src[dst_cursor++] ) |
			         ( (uint)dst_src[dst_cursor++] <<  8 ) |
			         ( (uint)dst_src[dst_cursor++] << 16 ) |
			         ( (uint)dst_src[dst_cursor++] << 24 );
			encBlocks = ( (uint)dst_src[dst_cursor++] ) |
			            ( (uint)dst_src[dst_cursor++] <<  8 ) |
			            ( (uint)dst_src[dst_cursor++] << 16 ) |
			            ( (uint)dst_src[dst_cursor++] << 24 );
			// A stored length larger than the data area before the trailer yields null. For
			// example, a 60-byte input allows at most 32.
			if( encBlocks > (uint)( srcSize - ( 16 + 12 ) ) ) { // 16byte*1ヘッダ, 12byteフッタ
				return null;
			}

			uint blocks = 1;
            if (encBlocks > 0)
            {
				blocks = ( encBlocks + (16-1) ) >> 4;
            }
			else
            {
				blocks = 1;
            }
			// The range must hold every block the stored length implies. For example, length 20
			// needs 2 blocks, so srcSize must be at least 32+24 = 56.
			if( srcSize < ( ( blocks << 4 ) + 16 + 4 + 4 ) ) { // 16byte*1ヘッダ, 4byteバージョン, 4byteチェックサム
				return null;
			}

			uint[] seed = new uint[4];
			int passwdOfs = 0;
			int passwdStep = password.Length / 4;
			for( int i = 0; i < 4; i++ ) {
				seed[i] = FNV1.Compute( password, passwdOfs, passwdStep );
				passwdOfs += passwdStep;
			}

			// Decryption writes into src itself, so the caller's buffer is overwritten even when
			// null is returned later.
			byte[] dst_src1 = src;
			uint dst_cursor1 = (uint)srcOfs;
			byte[] dst_src2 = src;
			uint dst_cursor2 = (uint)srcOfs;
			// cursor1 starts at the last block and cursor2 at the block before it. Blocks are
			// undone last to first so the preceding block is still in transformed form when it is
			// XORed back out.
			dst_cursor1 += ( ( blocks - 1 ) << 4 );
			dst_cursor2 = dst_cursor1 - 16;
			// With one block the loop does not run because blocks-1 is 0. The unsigned i stops at
			// 1, so it never wraps.
			for( uint i = blocks - 1; i >= 1; i-- ) {
				for( int j = 0; j < 4; j++ ) {
					uint c = ( (uint)dst_src1[dst_cursor1+0] ) |
					         ( (uint)dst_src1[dst_cursor1+1] <<  8 ) |
					         ( (uint)dst_src1[dst_cursor1+2] << 16 ) |
					         ( (uint)dst_src1[dst_cursor1+3] << 24 );
					// Rotating right by 7 undoes the left rotation. The seed word and then the
					// preceding block's word are XORed away, reversing Encrypt's steps.
					c =  ( ( c >>  7 ) & 0x01ffffff )
					   | ( ( c <<  25 ) & 0xfe000000 )
					   ;
					c ^= seed[j];

					uint nc = ( (uint)dst_src2[dst_cursor2++] ) |
					          ( (uint)dst_src2[dst_cursor2++] <<  8 ) |
					          ( (uint)dst_src2[dst_cursor2++] << 16 ) |
					          ( (uint)dst_src2[dst_cursor2++] << 24 );
					c ^= nc;

					dst_src1[dst_cursor1++] = (byte)( ( c >>  0 ) & 0xff );
					dst_src1[dst_cursor1++] = (byte)( ( c >>  8 ) & 0xff );
					dst_src1[dst_cursor1++] = (byte)( ( c >> 16 ) & 0xff );
					dst_src1[dst_cursor1++] = (byte)( ( c >> 24 ) & 0xff );
				}
				// Each pass leaves both cursors 16 bytes past their block, so subtracting 32 moves
				// them one block back. After the loop, cursor1 points at the first block.
				dst_cursor1 -= 32;
				dst_cursor2 -= 32;
			}
			// The first block is undone with the random words from the trailer in place of a
			// preceding block.
			uint[] key = random;
			int keyOfs = 0;
			for( int i = 0; i < 4; i++ ) {
				uint c = ( (uint)dst_src1[dst_cursor1+0] ) |
				         ( (uint)dst_src1[dst_cursor1+1] <<  8 ) |
				         ( (uint)dst_src1[dst_cursor1+2] << 16 ) |
				         ( (uint)dst_src1[dst_cursor1+3] << 24 );
				c =  ( ( c >>  7 ) & 0x01ffffff )
				   | ( ( c <<  25 ) & 0xfe000000 )
				   ;
				c ^= seed[i];
				c ^= key[keyOfs++];
				dst_src1[dst_cursor1++] = (byte)( ( c >>  0 ) & 0xff );
				dst_src1[dst_cursor1++] = (byte)( ( c >>  8 ) & 0xff );
				dst_src1[dst_cursor1++] = (byte)( ( c >> 16 ) & 0xff );
				dst_src1[dst_cursor1++] = (byte)( ( c >> 24 ) & 0xff );
			}
			// Only encBlocks bytes are copied out, which drops the zero fill of the last block.
			dec = new byte[encBlocks];
			System.Array.Copy( src, srcOfs, dec, 0, encBlocks );
			checksum = FNV1.Compute( dec );
			// A mismatch, such as one caused by a wrong password or altered bytes, returns null.
			if( checksum != keysum ) {
				return null;
			}

			return dec;
		}
	}
}
