using UnityEngine;

namespace UIO
{
	internal struct Matrix2x3
	{
		#region public Member Variables

		/// <summary>
		/// 行列の要素
		/// </summary>
		public float m0;
		public float m1;
		public float m2;
		public float m3;
		public float m4;
		public float m5;

		#endregion

		#region public Constructor

		/// <summary>
		/// 配列から行列要素を設定
		/// </summary>
		/// <param name="_m">[配列]float配列</param>
		public Matrix2x3(float[] _m)
		{
			m0 = _m[0];
			m1 = _m[1];
			m2 = _m[2];
			m3 = _m[3];
			m4 = _m[4];
			m5 = _m[5];
		}

		/// <summary>
		/// コピーコンストラクタ
		/// </summary>
		/// <param name="_rhs">[配列]コピー行列</param>
		public Matrix2x3(Matrix2x3 _rhs)
		{
			m0 = _rhs.m0;
			m1 = _rhs.m1;
			m2 = _rhs.m2;
			m3 = _rhs.m3;
			m4 = _rhs.m4;
			m5 = _rhs.m5;
		}

		#endregion

		#region public Property

		/// <summary>
		/// 行列単位元の取得
		/// </summary>
		public static Matrix2x3 identity { get { return new Matrix2x3(InitialElements); } }

		#endregion

		#region public Methods

		/// <summary>
		/// 拡大縮小
		/// </summary>
		/// <param name="_x">X方向拡大率</param>
		/// <param name="_y">Y方向拡大率</param>
		public void Scale(float _x, float _y)
		{
			m0 *= _x;
			m1 *= _y;
			m3 *= _x;
			m4 *= _y;
		}

		/// <summary>
		/// 回転
		/// </summary>
		/// <param name="_d">角度</param>
		public void Rotate(float _d)
		{
			//000 = (m0 *  C) + (m1 *  S)
			//001 = (m0 * -S) + (m1 *  C)
			//010 = (m3 *  C) + (m4 *  S)
			//011 = (m3 * -S) + (m4 *  C)
			float _a = _d * Mathf.Deg2Rad;
			float _c = Mathf.Cos(_a);
			float _s = Mathf.Sin(_a);
			float __m0 = m0;
			float __m1 = m1;
			float __m3 = m3;
			float __m4 = m4;
			// The old values are kept because m0 and m3 are overwritten before m1 and m4 are
			// computed from them.
			m0 = (__m0 * _c) + (__m1 * _s);
			m1 = (__m0 * -_s) + (__m1 * _c);
			m3 = (__m3 * _c) + (__m4 * _s);
			m4 = (__m3 * -_s) + (__m4 * _c);
		}

		/// <summary>
		/// 平行移動
		/// </summary>
		/// <param name="_x">X方向移動距離</param>
		/// <param name="_y">Y方向移動距離</param>
		public void Translate(float _x, float _y)
		{
			// Right-multiplied, so the offset passes through the current scale and rotation: after
			// Scale(2, 2), Translate(10, 0) adds 20 to m2.
			m2 += m0 * _x + m1 * _y;
			m5 += m3 * _x + m4 * _y;
		}

		/// <summary>
		/// 行列の乗算
		/// </summary>
		/// <param name="lhs">左辺行列</param>
		/// <param name="rhs">右辺行列</param>
		public void Mul(Matrix2x3 lhs, Matrix2x3 rhs)
		{
			//000 = (e00 *  r00) + (e01 *  r10) + (e02 *   0)
			//001 = (e00 *  r01) + (e01 *  r11) + (e02 *   0) 
			//010 = (e00 *  r02) + (e01 *  r12) + (e02 *   1)

			//100 = (e10 *  r00) + (e11 *  r10) + (e12 *   0)
			//101 = (e10 *  r01) + (e11 *  r11) + (e12 *   0)
			//110 = (e10 *  r02) + (e11 *  r12) + (e12 *   1)
			float _l0 = lhs.m0, _l1 = lhs.m1, _l2 = lhs.m2;
			float _l3 = lhs.m3, _l4 = lhs.m4, _l5 = lhs.m5;
			float _r0 = rhs.m0, _r1 = rhs.m1, _r2 = rhs.m2;
			float _r3 = rhs.m3, _r4 = rhs.m4, _r5 = rhs.m5;

			// this = lhs * rhs with an implied bottom row of 0 0 1. lhs translation is added as
			// is, and rhs translation goes through lhs's linear part.
			m0 = _l0 * _r0 + _l1 * _r3;
			m1 = _l0 * _r1 + _l1 * _r4;
			m2 = _l0 * _r2 + _l1 * _r5 + _l2;
			m3 = _l3 * _r0 + _l4 * _r3;
			m4 = _l3 * _r1 + _l4 * _r4;
			m5 = _l3 * _r2 + _l4 * _r5 + _l5;
		}

		/// <summary>
		/// 右辺との行列乗算
		/// </summary>
		/// <param name="rhs">右辺値</param>
		public void Mul(Matrix2x3 rhs)
		{
			Mul(this, rhs);
		}

		/// <summary>
		/// 文字列化
		/// </summary>
		/// <returns>文字列</returns>
		public override string ToString()
		{
			System.Text.StringBuilder _sb = new System.Text.StringBuilder();
			_sb.Append("m0 = ").Append(m0).Append(", m1 = ").Append(m1).Append(", m2 = ").Append(m2).Append("\n");
			_sb.Append("m3 = ").Append(m3).Append(", m4 = ").Append(m4).Append(", m5 = ").Append(m5);
			return _sb.ToString();
		}

		#endregion

		#region private Member Variables

		private static readonly float[] InitialElements = new float[] { 1, 0, 0, 0, 1, 0 };

		#endregion

	} // struct Matrix2x3

	internal static class U
	{
		#region public Constant

		public static Vector3 Vector3Zero = Vector3.zero;
		public static Vector3 Vector3One = Vector3.one;
		public static Vector3 Vector3Forward = Vector3.forward;
		public static Quaternion QuaternionIdentity = Quaternion.identity;
		public static Rect RectZero = new Rect(0, 0, 0, 0);
		/// <summary>
		/// Mutable struct field: calling Scale, Rotate, Translate or Mul on it directly changes the
		/// shared value, so copy it to a local first.
		/// </summary>
		public static Matrix2x3 Matrix2x3Identity = Matrix2x3.identity;

		#endregion

		public static void ExtractTRS(ref Vector3 pos, ref Quaternion rot, ref Vector3 scl, Matrix2x3 m)
		{
			//移動を抽出
			pos.Set(m.m2, m.m5, 0.0f);
			//行列要素を削除
			m.m2 = 0.0f;
			m.m5 = 0.0f;
			// m is a copy, so the zeroing and normalizing below never reach the caller. Scale is
			// the column length: m0 = 3, m3 = 4 gives 5. It is never negative, so a mirrored axis
			// is not reported as negative scale.
			float _sX = (m.m0 * m.m0) + (m.m3 * m.m3); //xのスケーリング
			float _sY = (m.m1 * m.m1) + (m.m4 * m.m4); //yのスケーリング
			if (Mathf.Abs(_sX - 1f) > float.Epsilon) _sX = Mathf.Sqrt(_sX);
			if (Mathf.Abs(_sY - 1f) > float.Epsilon) _sY = Mathf.Sqrt(_sY);
			scl.Set(_sX, _sY, 1.0f);
			// 1次変換行列に直交成分及び平行移動が無い場合は回転なし
			if (Mathf.Abs(scl.x) < float.Epsilon || Mathf.Abs(scl.y) < float.Epsilon)
			{
				m.m0 = 1.0f;
				m.m1 = 0.0f;
				m.m3 = 0.0f;
				m.m4 = 1.0f;
			}
			else
			{
				//スケール成分を削除
				float _isX = 1 / scl.x;
				float _isY = 1 / scl.y;
				m.m0 *= _isX;
				m.m1 *= _isY;
				m.m3 *= _isX;
				m.m4 *= _isY;
			}
			// 回転を抽出
			float _r = 0;
			// Acos only yields 0 to 180 degrees, so the sign comes from m3, which holds the sine.
			// From identity, Rotate(-90) gives m0 about 0 and m3 = -1, which comes back as -90
			// degrees.
			if (m.m3 >= 0)
				_r = Mathf.Acos(m.m0);
			else
				_r = -Mathf.Acos(m.m0);
			rot = Quaternion.AngleAxis(_r * Mathf.Rad2Deg, Vector3.forward);
		}

		/// <summary>
		/// dstの前方と一致しているか。
		/// </summary>
		/// <param name="dst"></param>
		/// <param name="dstofs"></param>
		/// <param name="src"></param>
		/// <returns></returns>
		public static bool IsEquals(byte[] dst, int dstofs, byte[] src)
		{
			// An empty src matches for any dstofs up to dst.Length.
			int _dstLen = dst.Length - dstofs;
			if (_dstLen < src.Length)
			{
				return false;
			}
			int _dstIdx = dstofs;
			int _idx = 0;
			int _len = src.Length;
			while (_len-- > 0)
			{
				if (dst[_dstIdx++] != src[_idx++])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// バイト配列を整数に変換
		/// </summary>
		/// <param name="data">[配列]バイト型配列</param>
		/// <param name="offset">[int]オフセット位置</param>
		/// <returns>[int]整数</returns>
		public static int Bytes2Int(byte[] data, int offset)
		{
			// Big-endian: bytes 00 00 01 02 give 258. A first byte of 0x80 or more lands in the
			// sign bit.
			return
			(data[offset + 0] << 24) |
			(data[offset + 1] << 16) |
			(data[offset + 2] << 8) |
			(data[offset + 3] << 0);
		}

		public static int Interpolate(int begin, int end, int period, int now, float factor)
		{
			// Guarded first so period is never zero in the division. A factor of zero or less
			// yields begin, not end.
			if (period <= 0) return begin;
			if (now < 0) return begin;
			if (now >= period) return end;
			if (factor <= 0.0) return begin;
			if (begin == end) return begin;
			// With begin 0, end 1000, period 10, now 5 and factor 2, x = 0.25, giving 250. Factor
			// 1 is linear, and the result is truncated toward zero.
			var _x = Mathf.Pow((float)now / (float)period, factor);
			var _revX = 1.0f - _x;
			return (int)((float)begin * _revX + (float)end * _x);
		}

		public static string ColorExpression(int r,int g,int b)
		{
			// Alpha is fixed at FF: 255, 128, 0 gives "#FF8000FF".
			return string.Format("#{0,0:X2}{1,0:X2}{2,0:X2}FF", r, g, b);
		}
	}
}
