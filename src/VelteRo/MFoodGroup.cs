/*
 * Loads the food-group master CSV into a dictionary keyed by food_group and offers three views:
 * tab groups ordered by tab_sort, every group ordered by id, and a single lookup by id. Create is
 * the only construction path, and rows with a repeated food_group keep the last one read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MFoodGroup
	{
		// 原本
		public class One
		{
			public One (CsvLeader csv, int line)
			{
				food_group = csv.GetInt (line, "food_group"); // フードグループ
				name = csv.GetString (line, "name"); // フードグループの名前
				tab_sort = csv.GetInt (line, "tab_sort");
				is_image = csv.GetBool (line, "is_image");
			}

			// フードグループ
			public int food_group {
				get;
				private set;
			}
			// フードグループの名前
			public string name {
				get;
				private set;
			}
			// 表示順番
			public int tab_sort {
				get;
				private set;
			}
			// フード画像対象
			public bool is_image {
				get;
				private set;
			}
		}
		
		private MFoodGroup ()
		{
			dict = new Dictionary<int, One> ();
		}

		public Dictionary<int, One> dict {
			get; private set;
		}

		public static MFoodGroup Create ()
		{
			CsvLeader csv = CsvLeader.Create (Util.LoadCacheFile (FileName.foodGroupCsv));
			MFoodGroup master = new MFoodGroup ();
			for (int i = 0; i < csv.Count (); i++) {
				One one = new One (csv, i);
				master.dict [one.food_group] = one;
			}
			return master;
		}

		public List<One> GetTabList ()
		{
			List<KeyValuePair<int, One>> list_pair = new List<KeyValuePair<int, One>> (dict);
			// Groups whose tab_sort is zero or negative are left out of the tabs and the rest are
			// ordered ascending; for example, tab_sort values 0, 2, 1 yield the 1 and then the 2.
			var list_sort = list_pair.Where (s => 0 < s.Value.tab_sort).OrderBy (s => s.Value.tab_sort);
			List<One> list = new List<One> ();

			foreach (var pair in list_sort) {
				list.Add (pair.Value);
			}

			return list;
		}

		public List<One> GetAllList ()
		{
			List<KeyValuePair<int, One>> list_pair = new List<KeyValuePair<int, One>> (dict);
			// Ordering by dictionary key, which is food_group, returns every group, including
			// those hidden from the tabs.
			var list_sort = list_pair.OrderBy (s => s.Key);
			List<One> list = new List<One> ();
			
			foreach (var pair in list_sort) {
				list.Add (pair.Value);
			}

			return list;
		}		
		public One Get (int food_group)
		{
			if (dict.ContainsKey (food_group)) {
				return dict [food_group];
			}
			// A missing group id is logged through Util.Err and yields null.
			Util.Err (string.Format ("■food_group = {0} does not exist in {1}", food_group, FileName.foodGroupCsv));
			return null;
		}
	}
}
