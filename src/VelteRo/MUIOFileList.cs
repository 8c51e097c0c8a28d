/*
 * Maps each theme in the UIO CSV to its uio_file name and its bg number, keeping the last row for
 * a repeated theme. Both lookups read the same entry and fall back without reporting an error when
 * the theme is unknown.
 */
using System.Collections.Generic;

namespace VelteRo {
	public class MUIOFileList {
		private MUIOFileList() {
			dict = new Dictionary<string, Info>();
		}
		public Dictionary<string, Info> dict { get; private set; }
		public static MUIOFileList Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.uioCsv));
			MUIOFileList mgr = new MUIOFileList();
			for (int i = 0; i < csv.Count(); i++) {
				string _theme = csv.GetString(i, "theme");
				Info info = new Info(csv, i);
				mgr.dict[_theme] = info;
			}
			return mgr;
		}
		/// <summary>
		/// An unknown theme gives an empty string.
		/// </summary>
		public string UIOFile(string theme) {
			if(dict.ContainsKey(theme)) {
				return dict[theme].uio_file;
			} else {
				return string.Empty;
			}
		}
		/// <summary>
		/// An unknown theme gives 0.
		/// </summary>
		public int UIOBg(string theme) {
			if(dict.ContainsKey(theme)) {
				return dict[theme].bg;
			} else {
				return 0;
			}
		}
		public class Info {
			public Info(CsvLeader csv, int line) {
				uio_file = csv.GetString(line, "uio_file");
				bg = csv.GetInt(line, "bg");
			}
			public string uio_file { get; private set; }
			public int bg { get; private set; }
		}
	}
}
