using UnityEngine;

namespace VelteRo
{
	/// <summary>
	/// ステージ上の座標
	/// </summary>
	public class Position
	{
		public int x;
		public int z;

		public Position(int _x, int _z)
		{
			x = _x;
			z = _z;
		}

		public Position()
		{
		}

		/// <summary>
		/// 3D空間の座標へ
		/// </summary>
		/// <returns>The v.</returns>
		public Vector3 ToVector3D()
		{
			// Adding 0.5 puts the point at the centre of the cell, for example cell (2,3) becomes
			// (2.5, 0, 3.5).
			return new Vector3(x+0.5f, 0.0f, z+0.5f);
		}
	}
}
