using System;

namespace Norterix.YT.Random
{
	/// <summary>
	/// XorShift128 クラス.
	/// </summary>
	/// <remarks>
	/// Marsaglia の xorshift128 による擬似乱数生成器です.暗号用途には使えません.
	/// </remarks>
	public class XorShift128
	{
		private uint x_;
		private uint y_;
		private uint z_;
		private uint w_;

		/// <summary>
		/// コンストラクタ.既定の初期値に現在時刻を混ぜて,実行ごとに異なる系列にする.
		/// </summary>
		public XorShift128()
		{
			ulong ticks = (ulong)DateTime.UtcNow.Ticks;
			x_ = 123456789u ^ (uint)ticks;
			y_ = 362436069u ^ (uint)( ticks >> 32 );
			z_ = 521288629u ^ ( (uint)ticks * 1812433253u );
			w_ = 88675123u; // 状態が全て0にならないよう1語は既定値のまま
		}

		/// <summary>
		/// 次の乱数を返す.
		/// </summary>
		/// <returns>32bitの乱数.</returns>
		public uint Next()
		{
			uint t = x_ ^ ( x_ << 11 );
			x_ = y_;
			y_ = z_;
			z_ = w_;
			w_ = ( w_ ^ ( w_ >> 19 ) ) ^ ( t ^ ( t >> 8 ) );
			return w_;
		}
	}
}
