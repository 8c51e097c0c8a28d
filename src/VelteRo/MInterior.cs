/*
 * Holds the interior item master, loaded from the cached interior CSV into a dictionary keyed by
 * interior_id, with helpers to list items by group and find an item by kitchen. Create builds one
 * One per row, and a later duplicate id replaces an earlier one. Each One splits its
 * slash-separated group column into a list and falls back to its own interior_id when model_id is
 * not positive. Get and SearchKitchen report a miss through Util.Err and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
    public class MInterior
    {
		public static class Type
		{
			/// <summary>
			/// Values of interior_type; the numbering skips 12.
			/// </summary>
			public static readonly int CHAIR          =  1;
			public static readonly int TABLE          =  2;
			public static readonly int OBJECT         =  3;
			public static readonly int KITCHEN        =  4;
			public static readonly int STAGE          =  5;
			public static readonly int DOOR           =  6;
			public static readonly int WALL           =  7;
			public static readonly int FLOOR          =  8;
			public static readonly int AREA_WALL      =  9;
			public static readonly int AREA_FLOOR     = 10;
			public static readonly int CATERING       = 11;
			public static readonly int KITCHEN_WALL   = 13;
			public static readonly int KITCHEN_FLOOR  = 14;
			public static readonly int SHOP_BG        = 15;
		}

		public Dictionary<int, One> dict { get; private set; }

		private MInterior()
		{
			dict = new Dictionary<int, One>();
		}

		public static MInterior Create()
		{
			var csv = CsvLeader.Create(Util.LoadCacheFile(FileName.interiorCsv));

			var mi = new MInterior();
			for (int line = 0; line < csv.Count(); ++line)
			{
				var one = new One(csv, line);
				mi.dict[one.interior_id] = one;
			}
			return mi;
		}

		public One Get(int interior_id)
		{
			if (dict.ContainsKey(interior_id))
			{
				return dict[interior_id];
			}

			Util.Err(string.Format("■interior_id = {0} does not exist in {1}", interior_id, FileName.interiorCsv));
			return null;
		}

		public List<One> GetGroupList(int group_id)
		{
			// Works on a copy of the pairs, so the query does not enumerate dict directly.
			var listSelect = new List<KeyValuePair<int, One>>(dict);
			// Keeps items whose group list holds group_id and orders them by sort ascending;
			// OrderBy is stable, so items with equal sort keep dictionary enumeration order.
			var result = from s in listSelect where s.Value.interior_group.Contains(group_id) orderby s.Value.sort select s;

			List<One> listResult = new List<One>();
			foreach (KeyValuePair<int, One> s in result)
			{
				listResult.Add(s.Value);
			}
			return listResult;

		}

		//  キッチンを検索
		public One SearchKitchen(int kitchen_id)
		{
			// Linear scan that returns the first item in dictionary enumeration order whose
			// kitchen_id matches; if several items share a kitchen_id, which one comes back
			// follows that order.
			foreach (var s in dict)
			{
				if (s.Value.kitchen_id != kitchen_id)
				{
					continue;
				}
				return s.Value;
			}

			Util.Err(string.Format("■kitchen_id = {0} does not exist in {1}", kitchen_id, FileName.interiorCsv));
			return null;
		}

		public class One
		{
			public One(CsvLeader csv, int line)
			{
				interior_id = csv.GetInt(line, "interior_id");
				sort = csv.GetInt(line, "sort");
				name = csv.GetString(line, "name");
				name2 = csv.GetString(line, "name2");
				interior_type = csv.GetInt(line, "interior_type");
				interior_group = new List<int> ();
				var group_str = csv.GetString (line, "group");
				// A group value such as "3/7" becomes the list [3, 7], so one item can appear
				// under several groups in GetGroupList.
				var group = group_str.Split (new char[]{'/'} );
				foreach (var g in group) {
					interior_group.Add (Util.ParseInt (g));
				}
				group_icon = csv.GetInt(line, "group_icon");
				figure_type = csv.GetInt(line, "figure_type");
				stage_wall_x = csv.GetInt(line, "stage_wall_x");
				stage_wall_z = csv.GetInt(line, "stage_wall_z");
				floor_size_x = csv.GetInt(line, "floor_size_x");
				floor_size_z = csv.GetInt(line, "floor_size_z");
				wall_size = csv.GetInt(line, "wall_size");
				kitchen_id = csv.GetInt(line, "kitchen_id");
				lv = csv.GetInt(line, "lv");
				money = csv.GetInt(line, "money");
				buy_limit = csv.GetInt(line, "buy_limit");
				action = csv.GetString(line, "action");
				stamina_cost = csv.GetInt(line, "stamina_cost");
				affection = csv.GetInt(line, "affection");
				script_id = csv.GetInt(line, "script_id");
				model_id = csv.GetInt(line, "model_id");
                //  model_idが設定されていないオブジェクト対応
                // （親子で大掛かりなサイズ変更があったとしても、モデルパーツは一つのものだけしか用意されていないことがある）
                if (model_id <= 0)
                {
                    // For example, a row with interior_id 105 and model_id 0 ends with model_id
                    // 105.
                    model_id = interior_id;
                }
			}

			public int interior_id { get; private set; }
			public int sort { get; private set; }
			public string name { get; private set; }
			public string name2 { get; private set; }

			public int interior_type { get; private set; }
			public List<int> interior_group { get; private set; }
			public int group_icon { get; private set; }

			public int figure_type { get; private set; }

			public int stage_wall_x { get; private set; }
			public int stage_wall_z { get; private set; }
			public int floor_size_x { get; private set; }
			public int floor_size_z { get; private set; }
			public int wall_size { get; private set; }
			public int kitchen_id { get; private set; }

			public int lv { get; private set; }
			public int money { get; private set; }
			public int buy_limit { get; private set; }
			public string action { get; private set; }
			public int stamina_cost { get; private set; }
			public int affection { get; private set; }
			public int script_id { get; private set; }
			public int model_id { get; private set; }

			/// <summary>
			/// Joins the two name parts with no separator between them.
			/// </summary>
			public string Name()
			{
				return name + name2;
			}
		}
	}
}
