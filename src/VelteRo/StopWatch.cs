/*
 * Adds up Time.deltaTime while Update is called each frame. Being a struct, each copy keeps its
 * own passTm.
 */
using UnityEngine;

namespace VelteRo
{
	/// <summary>
	/// Unity上で任意の間隔で実行する用
	/// </summary>
	public struct StopWatch
	{
		public float passTm;

		public void Reset()
		{
			this.passTm = 0.0f;
		}

		public void Update()
		{
			this.passTm += Time.deltaTime;
		}

		public bool IsPassed(float sec)
		{
			return (this.passTm >= sec);
		}
	}
}
