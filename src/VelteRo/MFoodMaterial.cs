/*
 * Loads the food-material master CSV into a dictionary keyed by food_material_id, one One per row,
 * and looks materials up by id. Create is the only way to build the master, and a repeated id
 * keeps the last row. Each row keeps its kitchen ids as a list parsed from a single column.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MFoodMaterial
	{
		// 原本
		public class One
		{
			public One (CsvLeader csv, int line)
			{
				food_material_id = csv.GetInt (line, "food_material_id"); // フードマテリアルID
				sort = csv.GetInt (line, "sort"); // ソート用
				name = csv.GetString (line, "name"); // フードマテリアルの名前
				name2 = csv.GetString (line, "name2"); // 名前2
				kitchen_ids = new List<int> (); // 手に入れる場所
				// The kitchen_id column may list several ids separated by '/'; for example, "1/4"
				// gives [1, 4], and each piece goes through Util.ParseInt.
				string[] ids = csv.GetString (line, "kitchen_id").Split ('/');
				foreach (var id in ids) {
					kitchen_ids.Add (Util.ParseInt (id));
				}
				limit_lv = csv.GetInt (line, "limit_lv"); // 解禁レベル
				create_time = csv.GetInt (line, "create_time"); // 作成時間(秒)
				time_crunch_cost = csv.GetInt (line, "time_crunch_cost"); // 時間短縮コスト
				money = csv.GetInt (line, "money"); // おさい銭
				exp = csv.GetInt (line, "exp"); // 獲得経験値
				affection = csv.GetInt (line, "affection"); // 獲得好感度
			}

			// フードマテリアルID
			public int food_material_id {
				get;
				private set;
			}
			// ソート用
			public int sort {
				get;
				private set;
			}
			// フードマテリアルの名前
			public string name {
				get;
				private set;
			}
			// 名前2
			public string name2 {
				get;
				private set;
			}

			// 手に入れる場所
			public List<int> kitchen_ids {
				get;
				private set;
			}

			// 解禁レベル
			public int limit_lv {
				get;
				private set;
			}
			// 作成時間(秒)
			public int create_time {
				get;
				private set;
			}
			// 時間短縮コスト
			public int time_crunch_cost {
				get;
				private set;
			}
			// おさい銭
			public int money {
				get;
				private set;
			}
			// 獲得経験値
			public int exp {
				get;
				private set;
			}
			// 獲得好感度
			public int affection {
				get;
				private set;
			}

			// 名前合わせ
			public string Name ()
			{
				// Joins name and name2 with no separator, so "A" and "B" give "AB".
				return this.name + this.name2;
			}
		}
		
		private MFoodMaterial ()
		{
			dict = new Dictionary<int, One> ();
		}

		public Dictionary<int, One> dict {
			get; private set;
		}

		public static MFoodMaterial Create ()
		{
			CsvLeader csv = CsvLeader.Create (Util.LoadCacheFile (FileName.foodMaterialCsv));
			MFoodMaterial master = new MFoodMaterial ();
			for (int i = 0; i < csv.Count (); i++) {
				One one = new One (csv, i);
				// Assigning by key lets a later row with the same id replace an earlier one
				// instead of throwing.
				master.dict [one.food_material_id] = one;
			}
			return master;
		}

		public One Get (int food_material_id)
		{
			// A missing id is logged through Util.Err and yields null, so callers must check the
			// result.
			if (dict.ContainsKey (food_material_id)) {
				return dict [food_material_id];
			}
			Util.Err (string.Format ("■food_material_id = {0} does not exist in {1}", food_material_id, FileName.foodMaterialCsv));
			return null;
		}

	}
}
