/*
 * Loads story commands from CSV bytes, one entry per row holding a line id, a numeric command and
 * twelve string parameters, and offers typed readers for those parameters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo
{
	public class StoryScript {
		private StoryScript() { }
		public int line { get; private set; }
		public int command { get; private set; }
		public string[] param { get; private set; }

		/// <summary>
		/// Unlisted members follow the one before: CHARA is 16, EFFECT 17, SELECT 18, BATCH 22, SWF
		/// 25 and MAX 26.
		/// </summary>
		public enum Command
		{
			TEXT,
			BG			= 2,
			BGM			= 4,
			SE			= 15,
			CHARA,
			EFFECT,
			SELECT,
			GOTO		= 21,
			BATCH,
			ITEM		= 24,
			SWF,
			MAX,
		};

		public static readonly int PARAM_MAX = 12;

		public static List<StoryScript> Create(byte[] data, Dictionary<string, ScriptMacro> macro)
		{
			CsvLeader r = CsvLeader.Create(data);
			List<StoryScript> result = new List<StoryScript>();
			for (int i = 0; i < r.Count(); ++i)
			{
				StoryScript w = new StoryScript();
				w.line = r.GetInt(i, "id");
				w.param = new string[StoryScript.PARAM_MAX];
				string attr = r.GetString(i, "attr");
				// An attr naming a macro supplies the command, and each param column left empty
				// falls back to the macro's value at the same index.
				if (macro.ContainsKey(attr))
				{
					// マクロ拡張
					ScriptMacro outer = macro[attr];
					w.command = outer.command;
					for (int j = 0;j < StoryScript.PARAM_MAX;++j)
					{
						// Columns param1 to param12 are stored at indexes 0 to 11.
						string str = r.GetString(i, string.Format("param{0}", j+1));
						if (string.Empty == str) {
							w.param[j] = outer.param[j];
						} else {
							w.param[j] = str;
						}
					}
				} else
				{
					// 通常データ
					w.command = Util.ParseInt(attr);
					for (int j = 0; j < StoryScript.PARAM_MAX; ++j)
					{
						w.param[j] = r.GetString(i, string.Format("param{0}", j+1));
					}
				}
				result.Add(w);
			}
			return result;
		}

		// 数値取得
		public int getInt(int i)
		{
			return Util.ParseInt(param[i]);
		}

		// 文字列取得
		public string getStr(int i)
		{
			return param[i];
		}

		// Bool値取得
		public bool getBool(int i)
		{
			return 0 < Util.ParseInt(param[i]);
		}

		// 色取得
		public Color getColor(int i)
		{
			return StoryUtil.hex2ToColor(param[i]);
		}

		// 時間はCSV数値が100倍になっているので再計算
		public float getSec(int i)
		{
			// Stored in hundredths of a second: 150 gives 1.5.
			return ChangeSec(Util.ParseInt(param[i]));
		}

		public float ChangeSec(float value)
		{
			return value / 100.0f;
		}
	}
}
