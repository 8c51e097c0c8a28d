/*
 * Loads the common icon CSV into a map from icon_id to name and looks names up by id. A later row
 * with the same icon_id replaces an earlier one.
 */
using System.Collections.Generic;

namespace VelteRo {
	public class MCommonIcon {
		private MCommonIcon() {
			dict = new Dictionary<int, string>();
		}
		public Dictionary<int, string> dict { get; private set; }
		public static MCommonIcon Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.commonIconCsv));
			MCommonIcon mgr = new MCommonIcon();
			for (int i = 0; i < csv.Count(); i++) {
				int icon_id = csv.GetInt(i, "icon_id");
				string name = csv.GetString(i, "name");
				mgr.dict[icon_id] = name;
			}
			return mgr;
		}
		/// <summary>
		/// Returns null and reports through Util.Err when the id is not loaded.
		/// </summary>
		public string Get(int key) {
			if(dict.ContainsKey(key)) {
				return dict[key];
			} else {
				Util.Err(string.Format("■icon_id = {0} does not exist in {1}", key, FileName.commonIconCsv));
				return null;
			}
		}
	}
}
