/*
 * Loads the cached script_macro CSV into a dictionary keyed by macro_code. Each entry holds an
 * integer command and a fixed-length parameter array.
 */
using System.Collections.Generic;

namespace VelteRo
{
	/// <summary>
	/// スクリプトマクロテーブル取得クラス.
	/// </summary>
	public class ScriptMacro
	{
		/// <summary>
		/// プライベートコンストラクタ.
		/// </summary>
		ScriptMacro() {}

		/// <summary>
		/// コマンド.
		/// </summary>
		public int command {
			get;
			private set;
		}

		/// <summary>
		/// パラメータ.
		/// </summary>
		public string[] param {
			get;
			private set;
		}

		/// <summary>
		/// テーブル作成.
		/// </summary>
		public static Dictionary<string, ScriptMacro> Create()
		{
			var csv = CsvLeader.Create( Util.LoadCacheFile(FileName.script_macro) );
			var ret = new Dictionary<string,ScriptMacro>();
			for( int i = 0; i < csv.Count(); i ++ )
			{
				string key = csv.GetString( i, "macro_code" );
				var macro = new ScriptMacro();
				// The command comes from the attr column.
				macro.command = csv.GetInt( i, "attr" );

				// The array always has PARAM_MAX entries; index no reads column param{no+1}, so
				// index 0 reads param1.
				macro.param = new string[StoryScript.PARAM_MAX];
				for( int no = 0; no < StoryScript.PARAM_MAX; no ++ )
				{
					macro.param[no] = csv.GetString( i, string.Format("param{0}", no+1 ) );
				}

				// If a macro_code repeats, the last row wins.
				ret[key] = macro;
			}

			return ret;
		}
	}
}
