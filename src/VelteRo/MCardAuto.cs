/*
 * Loads the auto-card master CSV into a dictionary keyed by auto_id, one One per row, and offers
 * lookup by id plus a list ordered by the sort column. Create is the only way to build an instance
 * because the constructor is private. Each row's flag columns are turned into booleans as the row
 * is parsed. Rows that share an auto_id overwrite earlier ones, so the last such row wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MCardAuto
	{
		// 原本
		public class One
		{
			public One (CsvLeader csv, int line)
			{
				auto_id = csv.GetInt (line, "auto_id"); // オートカードID
				sort = csv.GetInt (line, "sort"); // ソート用
				// Any positive value counts as true, and zero or a negative number gives false;
				// every flag column below follows the same rule.
				is_exist = 0 < csv.GetInt (line, "is_exist"); // 登場するかどうか
				text1 = csv.GetString (line, "text1"); // オートカードタイプ選択時
				text2 = csv.GetString (line, "text2"); // オートカード選択時
				event_boost = 0 < csv.GetInt (line, "event_boost"); // イベントブースト
				jewel_num = 0 < csv.GetInt (line, "jewel_num"); // ゲットリズム数UP
				jewel_medium = 0 < csv.GetInt (line, "jewel_medium"); // ジュエルブーストLv40以下
				jewel_large = 0 < csv.GetInt (line, "jewel_large"); // ジュエルブーストLv41以上
				quick_create = 0 < csv.GetInt (line, "quick_create"); // お料理作成スピードUP
				exp = 0 < csv.GetInt (line, "exp"); // 獲得経験値UP
				money = 0 < csv.GetInt (line, "money"); // 獲得小判UP
				food_group = csv.GetInt (line, "food_group"); // フードグループ
			}

			// オートカードID
			public int auto_id {
				get;
				private set;
			}

			// ソート用
			public int sort {
				get;
				private set;
			}

			// 登場するかどうか
			public bool is_exist {
				get;
				private set;
			}

			// オートカードタイプの説明文
			public string text1 {
				get;
				private set;
			}

			// オートカードの説明文
			public string text2 {
				get;
				private set;
			}

			// イベントブースト
			public bool event_boost {
				get;
				private set;
			}

			// ゲットリズム数UP
			public bool jewel_num {
				get;
				private set;
			}

			// ジュエルブーストLv40以下
			public bool jewel_medium {
				get;
				private set;
			}

			// ジュエルブーストLv41以上
			public bool jewel_large {
				get;
				private set;
			}

			// 料理作成スピードUP
			public bool quick_create {
				get;
				private set;
			}

			// 獲得経験値UP
			public bool exp {
				get;
				private set;
			}

			// 獲得小判UP
			public bool money {
				get;
				private set;
			}

			// フードグループ
			public int food_group {
				get;
				private set;
			}

		}
		
		private MCardAuto ()
		{
			dict = new Dictionary<int, One> ();
		}

		public Dictionary<int, One> dict {
			get; private set;
		}

		public static MCardAuto Create ()
		{
			CsvLeader csv = CsvLeader.Create (Util.LoadCacheFile (FileName.cardAutoCsv));
			MCardAuto master = new MCardAuto ();
			for (int i = 0; i < csv.Count (); i++) {
				One one = new One (csv, i);
				// Assigning by key rather than calling Add means a duplicate auto_id replaces the
				// earlier row instead of throwing.
				master.dict [one.auto_id] = one;
			}
			return master;
		}

		public List<One> GetList ()
		{
			List<One> list = new List<One> ();
			// OrderBy is a stable ascending sort, so cards with equal sort values keep the
			// dictionary's enumeration order; for example, sort values 2, 1, 2 yield the 1 first
			// and then both 2s.
			List<KeyValuePair<int, One>> list_pair = dict.OrderBy (s => s.Value.sort).ToList ();
			foreach (var pair in list_pair) {
				list.Add (pair.Value);
			}
			return list;
		}

		public One Get (int auto_id)
		{
			// A missing id is reported through Util.Err and answered with null, so callers must
			// check the result.
			if (dict.ContainsKey (auto_id)) {
				return dict [auto_id];
			}
			Util.Err (string.Format ("■item_id = {0} does not exist in {1}", auto_id, FileName.cardAutoCsv));
			return null;
		}
	}
}
