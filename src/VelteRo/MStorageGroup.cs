/*
 * Loads the storage group CSV into a dictionary keyed by the group number, which One reads from
 * the storage_group column. GetAllList returns every row ordered by tab_sort, and Get reports a
 * missing group through Util.Err and returns null. Category holds two named group numbers.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	// ==========================================================
	// MStorageGroup
	// ==========================================================
	public class MStorageGroup {
		public Dictionary<int, One> dict { get; private set; }

		MStorageGroup() {
			dict = new Dictionary<int, One>();
		}

		//! create
		public static MStorageGroup Create() {
			// csv
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.storageGroupCsv));
			MStorageGroup parent = new MStorageGroup();

			// create child
			for (int i = 0; i < csv.Count(); i++) {
				One child = new One(csv, i);
				// A repeated storage_group value overwrites the earlier row.
				parent.dict[child.group] = child;
			}

			return parent;
		}

		//! get
		public List<One> GetAllList() {
			// The pairs are copied and then stably sorted by ascending tab_sort, so rows with
			// equal tab_sort keep their dictionary order.
			List<KeyValuePair<int, One>> li = new List<KeyValuePair<int, One>>(dict);
			var orderd = from s in li
						 orderby s.Value.tab_sort
						 select s;
			
			var list = new List<One>();
			foreach (var i in orderd) {
				list.Add(i.Value);
			}
			return list;
		}

		//! groupから調べる
		public One Get(int group) {
			if (dict.ContainsKey(group)) {
				return dict[group];
			} else {
				Util.Err(string.Format("■storage_group = {0} does not exist in {1}",
									   group, FileName.storageGroupCsv));
				return null;
			}
		}

		// ==========================================================
		// カテゴリ
		// ==========================================================
		public static class Category {
			/// <summary>
			/// These are static readonly fields, not const, so they cannot be used as switch case
			/// labels.
			/// </summary>
			static public readonly int FOOD_MATERIAL = 1;
			static public readonly int FOOD = 2;
		}

		// ==========================================================
		// One
		// ==========================================================
		public class One {
			//! constructor
			public One(CsvLeader csv, int line) {
				// The group property is filled from the storage_group column, not from a column
				// named group.
				group    = csv.GetInt(line, "storage_group");
				name     = csv.GetString(line, "name");
				tab_sort = csv.GetInt(line, "tab_sort");
			}

			//! member
			public int   group { get; private set; }
			public string name { get; private set; }
			public int   tab_sort { get; private set; }
		} // One
	} // MStorageGroup
} // VelteRo
