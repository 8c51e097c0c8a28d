/*
 * Builds an id-to-name dictionary from the cached replace_name CSV.
 */
using System.Collections.Generic;

namespace VelteRo
{
	/// <summary>
	/// ゲーム内置換テーブル取得クラス.
	/// </summary>
	public static class ReplaceName
	{
		/// <summary>
		/// nameテーブル作成.
		/// </summary>
		public static Dictionary<string,string> Create()
		{
			var csv = CsvLeader.Create( Util.LoadCacheFile(FileName.replace_name) );
			var ret = new Dictionary<string,string>();
			for( int i = 0; i < csv.Count(); i ++ )
			{
				string key = csv.GetString( i, "id" );
				string name = csv.GetString( i, "name" );

				// If an id appears again, the later row overwrites the earlier one.
				ret[key] = name;
			}

			return ret;
		}
	}
}
