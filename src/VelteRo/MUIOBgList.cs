/*
 * Maps bg numbers from the UIO background CSV to names. A repeated bg keeps the last row.
 */
using System.Collections.Generic;

namespace VelteRo {
	public class MUIOBgList {
		private MUIOBgList() {
			dict = new Dictionary<int, string>();
		}
		public Dictionary<int, string> dict { get; private set; }
		public static MUIOBgList Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.uioBgCsv));
			MUIOBgList mgr = new MUIOBgList();
			for (int i = 0; i < csv.Count(); i++) {
				int bg = csv.GetInt(i, "bg");
				string _name = csv.GetString(i, "name");
				mgr.dict[bg] = _name;
			}
			return mgr;
		}
		/// <summary>
		/// A missing bg gives an empty string, and nothing is reported through Util.Err.
		/// </summary>
		public string UIOBgFile(int bg) {
			if(dict.ContainsKey(bg)) {
				return dict[bg];
			} else {
				return string.Empty;
			}
		}
	}
}
