/*
 * Reads the friend tab CSV once in Create, through the private constructor, into a dictionary
 * keyed by tab_id. GetAllList returns every row ordered by tab_sort, and Get looks up one row by
 * id.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	// ==========================================================
	// MFriendTab
	// ==========================================================
	public class MFriendTab {
		public Dictionary<int, One> dict { get; private set; }

		MFriendTab() {
			dict = new Dictionary<int, One>();
		}

		//! create
		public static MFriendTab Create() {
			// csv
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.friendTabCsv));
			MFriendTab parent = new MFriendTab();

			// create child
			for (int i = 0; i < csv.Count(); i++) {
				One child = new One(csv, i);
				// If two rows share a tab_id, the later row replaces the earlier one, so the last
				// row in the file wins.
				parent.dict[child.tab_id] = child;
			}

			return parent;
		}

		//! get
		public List<One> GetAllList() {
			// The pairs are copied before sorting, and LINQ orderby is stable, so rows with equal
			// tab_sort keep the order they had in dict.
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

		//! tab_idから調べる
		public One Get(int tab_id) {
			if (dict.ContainsKey(tab_id)) {
				return dict[tab_id];
			} else {
				// A missing id is reported through Util.Err and then gives null, so callers must
				// check the result.
				Util.Err(string.Format("■tab_id = {0} does not exist in {1}",
									   tab_id, FileName.friendTabCsv));
				return null;
			}
		}

		// ==========================================================
		// One
		// ==========================================================
		public class One {
			//! constructor
			public One(CsvLeader csv, int line) {
				tab_id   = csv.GetInt(line, "tab_id");
				tab_sort = csv.GetInt(line, "tab_sort");
			}

			//! member
			public int tab_id { get; private set; }
			public int tab_sort { get; private set; }
		} // One
	} // MFriendTab
} // VelteRo
