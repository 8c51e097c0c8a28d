namespace Norterix.YT.Security
{
	/// <summary>
	/// FNV1 クラス.
	/// </summary>
	/// <remarks>
	/// 32bit の FNV-1 ハッシュ(乗算してからXOR)を計算します.
	/// </remarks>
	public class FNV1
	{
		private const uint OffsetBasis = 2166136261;
		private const uint Prime = 16777619;

		/// <summary>コンストラクタ.static メンバだけでクラスを構成しているのでプライベートにしてインスタンスを作らせない.</summary>
		private FNV1()
		{
		}

		/// <summary>
		/// ByteArray 全体のハッシュ値を返す.
		/// </summary>
		/// <param name="src">対象.</param>
		/// <returns>ハッシュ値.</returns>
		public static uint Compute( byte[] src )
		{
			return Compute( src, 0, src.Length );
		}

		/// <summary>
		/// ByteArray の一部のハッシュ値を返す.
		/// </summary>
		/// <param name="src">対象.</param>
		/// <param name="ofs">対象のオフセット.</param>
		/// <param name="len">対象のサイズ.</param>
		/// <returns>ハッシュ値.</returns>
		public static uint Compute( byte[] src, int ofs, int len )
		{
			uint hash = OffsetBasis;
			for( int i = ofs; i < ofs + len; i++ ) {
				hash = unchecked( hash * Prime );
				hash ^= src[i];
			}
			return hash;
		}
	}
}
