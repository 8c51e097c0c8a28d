using UnityEngine;

namespace VelteRo
{
	/// <summary>
	/// Vectro3の拡張メソッド
	/// </summary>
	public static class Vector3Extensions
	{
		/// <summary>
		/// 自身のXを設定し自身を返す
		/// </summary>
		/// <returns>自身</returns>
		/// <param name="v">V.</param>
		/// <param name="x">The x coordinate.</param>
		public static Vector3 SetX(this Vector3 v, float x)
		{
			// Vector3 is a struct, so this changes only the copy passed in; callers must use the
			// returned value, as in p = p.SetX(1f).
			v.Set(x, v.y, v.z);
			return v;
		}
		/// <summary>
		/// 自身のYを設定し自身を返す
		/// </summary>
		/// <returns>自身</returns>
		/// <param name="v">V.</param>
		/// <param name="y">The y coordinate.</param>
		public static Vector3 SetY(this Vector3 v, float y)
		{
			v.Set(v.x, y, v.z);
			return v;
		}
		/// <summary>
		/// 自身のZを設定し自身を返す
		/// </summary>
		/// <returns>自身</returns>
		/// <param name="v">V.</param>
		/// <param name="z">The z coordinate.</param>
		public static Vector3 SetZ(this Vector3 v, float z)
		{
			v.Set(v.x, v.y, z);
			return v;
		}
	}
}
