/*
 * Encrypts and decrypts byte ranges with AES in CBC mode, using the 16-, 24- or 32-byte password
 * directly as the key. Encrypt generates a random 16-byte IV, encrypts that IV alone as one block
 * under ZeroIV, and writes it first. It then appends the PKCS7-padded ciphertext of the data, made
 * with the random IV. Decrypt undoes the same two steps in the same order. Invalid arguments
 * throw, while any failure during the cipher work returns null.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Norterix.YT.Security
{
	/// <summary>
	/// AES クラス.
	/// </summary>
	public class AES
	{
		/// <summary>ゼロIVデータ.</summary>
		static readonly byte[] ZeroIV = new byte[16];

		/// <summary>コンストラクタ.static メンバだけでクラスを構成しているのでプライベートにしてインスタンスを作らせない.</summary>
		private AES()
		{
		}

		/// <summary>
		/// ByteArray で渡されたデータをAESで暗号化して ByteArray で返す.
		/// </summary>
		/// <param name="src">暗号対象.</param>
		/// <param name="password">暗号処理に使用するパスワード.</param>
		/// <returns>暗号化された ByteArray.エラーの場合はnullを返す.</returns>
		/// <remarks>
		/// 暗号はAESでCBCモードを使用.IVは暗号化時にランダムに生成しそれを暗号化して先頭に付加して返す.
		/// </remarks>
		public static byte[] Encrypt( byte[] src, byte[] password )
		{
			return Encrypt( src, 0, src.Length, password );
		}

		/// <summary>
		/// ByteArray で渡されたデータをAESで暗号化して ByteArray で返す.
		/// </summary>
		/// <param name="src">暗号化対象.</param>
		/// <param name="srcOfs">暗号化対象のオフセット.</param>
		/// <param name="srcSize">暗号化するデータサイズ.</param>
		/// <param name="password">暗号処理に使用するパスワード.</param>
		/// <returns>暗号化された ByteArray.エラーの場合はnullを返す.</returns>
		/// <remarks>
		/// 暗号はAESでCBCモードを使用.IVは暗号化時にランダムに生成しそれを暗号化して先頭に付加して返す.
		/// </remarks>
		public static byte[] Encrypt( byte[] src, int srcOfs, int srcSize, byte[] password )
		{
			// These checks throw before any cipher work starts; only exceptions raised after them
			// are turned into a null result.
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
			// The password bytes become the key unchanged, so KeySize below is Length*8. For
			// example, 24 bytes gives a 192-bit key.
			if( password.Length != 16 && password.Length != 24 && password.Length != 32 ) {
				throw new ArgumentException( "AES.Encrypt error. illegal password length = " + password.Length + "." );
			}

			byte[] ret = null;
			try {
				RijndaelManaged rm = new RijndaelManaged();
				using( MemoryStream ms = new MemoryStream() ) {
					// まずはIVを作る
					rm.GenerateIV();
					byte[] iv = rm.IV;
					byte[] cs_iv = null;
					// Key and IV are assigned after KeySize and BlockSize because setting a size
					// can discard a key or IV assigned earlier. The random IV is therefore kept in
					// the local iv first.
					rm.KeySize = password.Length * 8;
					rm.BlockSize = 128;
					rm.Mode = CipherMode.CBC;
					// No padding is used here: the IV is exactly one 128-bit block, so the wrapped
					// IV is also exactly 16 bytes, which Decrypt relies on.
					rm.Padding = PaddingMode.None;
					rm.Key = password;
					rm.IV = ZeroIV;
					using( ICryptoTransform encryptor = rm.CreateEncryptor() ) {
						cs_iv = encryptor.TransformFinalBlock( iv, 0, iv.Length );
					}
					ms.Write( cs_iv, 0, cs_iv.Length );

					rm.KeySize = password.Length * 8;
					rm.BlockSize = 128;
					rm.Mode = CipherMode.CBC;
					// PKCS7 always adds 1 to 16 bytes. For example, 20 data bytes become 32 and
					// the whole output is 48 bytes, and exactly 16 bytes also become 32.
					rm.Padding = PaddingMode.PKCS7;
					rm.Key = password;
					rm.IV = iv;
					using( ICryptoTransform encryptor = rm.CreateEncryptor() ) {
						// Disposing the CryptoStream writes the final padded block into ms.
						// ToArray below still works after that disposal has closed ms.
						using( CryptoStream cs = new CryptoStream( ms, encryptor, CryptoStreamMode.Write ) ) {
							cs.Write( src, srcOfs, srcSize );
						}
					}
					ret = ms.ToArray();
				}
			}
			catch( Exception ) {
				// Cipher errors are reported to the caller as null rather than thrown.
				ret = null;
			}
			return ret;
		}

		/// <summary>
		/// Encryptで暗号化されたByteArrayをAESで復号して ByteArray で返す.
		/// </summary>
		/// <param name="src">復号対象.</param>
		/// <param name="password">復号処理に使用するパスワード.</param>
		/// <returns>復号された ByteArray.エラーの場合はnullを返す.</returns>
		/// <remarks>
		/// 復号にはAESでCBCモードを使用.
		/// Encryptにより暗号化されたデータは、暗号化時に生成される16byteのIVが先頭に付加されて返される仕様
		/// になっているので、Decryptで正常に復号するために先頭16byteからIVを取得し復号処理で使用する.
		/// </remarks>
		public static byte[] Decrypt( byte[] src, byte[] password )
		{
			return Decrypt( src, 0, src.Length, password );
		}

		/// <summary>
		/// Encryptで暗号化されたByteArrayをAESで復号して ByteArray で返す
		/// </summary>
		/// <param name="src">暗号化対象.</param>
		/// <param name="srcOfs">暗号化対象のオフセット.</param>
		/// <param name="srcSize">暗号化するデータサイズ.</param>
		/// <param name="password">復号処理に使用するパスワード.</param>
		/// <returns>復号された ByteArray.エラーの場合はnullを返す.</returns>
		/// <remarks>
		/// 復号にはAESでCBCモードを使用.
		/// Encryptにより暗号化されたデータは、暗号化時に生成される16byteのIVが先頭に付加されて返される仕様
		/// になっているので、Decryptで正常に復号するために先頭16byteからIVを取得し復号処理で使用する.
		/// </remarks>
		public static byte[] Decrypt( byte[] src, int srcOfs, int srcSize, byte[] password )
		{
			if( src == null ) {
				throw new ArgumentNullException( "AES.Decrypt error. src is null." );
			}
			if( srcOfs < 0 ) {
				throw new ArgumentNullException( "AES.Decrypt error. srcOfs = " + srcOfs + "." );
			}
			if( srcSize <= 0 ) {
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

			byte[] ret = null;
			try {
				RijndaelManaged rm = new RijndaelManaged();
				byte[] iv = null;
				rm.KeySize = password.Length * 8;
				rm.BlockSize = 128;
				rm.Mode = CipherMode.CBC;
				rm.Padding = PaddingMode.None;
				rm.Key = password;
				rm.IV = ZeroIV;
				using( ICryptoTransform decryptor = rm.CreateDecryptor() ) {
					// The first 16 bytes of the range hold the wrapped IV. Decrypting them under
					// ZeroIV without padding recovers the IV used for the data.
					iv = decryptor.TransformFinalBlock( src, srcOfs, 16 );
				}
				srcOfs += 16;

				rm.KeySize = password.Length * 8;
				rm.BlockSize = 128;
				rm.Mode = CipherMode.CBC;
				rm.Padding = PaddingMode.PKCS7;
				rm.Key = password;
				rm.IV = iv;
				using( ICryptoTransform decryptor = rm.CreateDecryptor() ) {
					// The remaining srcSize-16 bytes are decrypted and the PKCS7 padding is
					// stripped. A wrong key or damaged data usually fails the padding check, and a
					// length that is not a multiple of 16 fails too; either exception becomes
					// null.
					ret = decryptor.TransformFinalBlock( src, srcOfs, srcSize - 16 );
				}
			}
			catch( Exception ) {
				ret = null;
			}

			return ret;
		}
	}
}
