/*
 * Loads interior group definitions from the cached CSV into a dictionary keyed by group id and
 * offers sorted views of them. Create builds one One per row, and a later duplicate group replaces
 * an earlier one. The tab lists include only groups with a positive sort value for that tab, while
 * GetAllList returns every group ordered by id. Get reports a missing group through Util.Err and
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	public class MInteriorGroup
	{
		public Dictionary<int, One> dict { get; private set; }

		private MInteriorGroup()
		{
			dict = new Dictionary<int, One>();
		}

		public static MInteriorGroup Create()
		{
			var csv = CsvLeader.Create(Util.LoadCacheFile(FileName.interiorGroupCsv));

			var mIG = new MInteriorGroup();
			for (int line = 0; line < csv.Count(); ++line)
			{
				var one = new One(csv, line);
				mIG.dict[one.group] = one;
			}
			return mIG;
		}

		//  タブ一覧を取得
		public List<One> GetTabList()
		{
			// A tab_sort of zero or less keeps a group out of the tab list; the rest come back in
			// ascending tab_sort order.
			var listSelect = new List<KeyValuePair<int, One>>(dict);
			var result = from s in listSelect where (0 < s.Value.tab_sort) orderby s.Value.tab_sort  select s;

			List<One> listResult = new List<One>();
			foreach (KeyValuePair<int, One> s in result)
			{
				listResult.Add(s.Value);
			}
			return listResult;
		}
		//  キッチンタブ一覧を取得
		public List<One> GetTabKitchenList()
		{
			// Same filter and order as GetTabList but on tab_kitchen_sort, so a group can be shown
			// in one tab list and hidden in the other.
			var listSelect = new List<KeyValuePair<int, One>>(dict);
			var result = from s in listSelect where (0 < s.Value.tab_kitchen_sort) orderby s.Value.tab_kitchen_sort  select s;

			List<One> listResult = new List<One>();
			foreach (KeyValuePair<int, One> s in result)
			{
				listResult.Add(s.Value);
			}
			return listResult;
		}
		
		//  全てのデータを取得
		public List<One> GetAllList()
		{
			// Ordered by dictionary key, which is the group value of each One.
			var listSelect = new List<KeyValuePair<int, One>>(dict);
			var result = from s in listSelect orderby s.Key select s;

			List<One> listResult = new List<One>();
			foreach (KeyValuePair<int, One> s in result)
			{
				listResult.Add(s.Value);
			}
			return listResult;
		}

		public One Get(int group)
		{
			if (dict.ContainsKey(group))
			{
				return dict[group];
			}
			
			Util.Err(string.Format("■group = {0} does not exist in {1}", group, FileName.interiorGroupCsv));
			return null;
		}

		public class One
		{
			public One(CsvLeader csv, int line)
			{
				group = csv.GetInt(line, "group");
				name = csv.GetString (line, "name");
				tab_sort = csv.GetInt(line, "tab_sort");
				tab_kitchen_sort = csv.GetInt(line, "tab_kitchen_sort");
				is_image = csv.GetBool(line, "is_image");
				is_icon = csv.GetBool(line, "is_icon");
			}

			public int group { get; private set; }
			public string name { get; private set; }

			public int tab_sort { get; private set; }
			public int tab_kitchen_sort { get; private set; }
			public bool is_image { get; private set; }
			public bool is_icon { get; private set; }
		}
	}
}
