/*
 * Builds a dictionary from the cached speed_table CSV, mapping each type to its float speed, with
 * later duplicate types overwriting earlier ones.
 */
using System.Collections.Generic;

namespace VelteRo
{
	/// <summary>
	/// 速度テーブル取得クラス.
	/// </summary>
	public static class SpeedTable
	{
		/// <summary>
		/// テーブル作成.
		/// </summary>
		public static Dictionary<string,float> Create()
		{
			var csv = CsvLeader.Create( Util.LoadCacheFile(FileName.speed_table) );
			var ret = new Dictionary<string, float>();
			for( int i = 0; i < csv.Count(); i ++ )
			{
				string key = csv.GetString( i, "type" );
				float speed = csv.GetFloat( i, "speed" );

				ret[key] = speed;
			}

			return ret;
		}
	}
}
