/*
 * Loads a sound list CSV whose file name the caller gives and indexes each row twice: by its id
 * column and by its title column. There can be one instance per file, and fileName is kept for
 * error messages.
 */
using System.Collections.Generic;

namespace VelteRo {
	public class MSoundList {
		private MSoundList(string _fileName) {
			fileName = _fileName;
			dict = new Dictionary<string, One>();
			name_dict = new Dictionary<string, One>();
		}
		public string fileName { get; private set; }
		public Dictionary<string, One> dict { get; private set; }
		public Dictionary<string, One> name_dict { get; private set; }
		public static MSoundList Create(string _fileName) {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(_fileName));
			MSoundList mgr = new MSoundList(_fileName);
			for (int i = 0; i < csv.Count(); i++) {
				One info = new One(csv, i);
				mgr.dict[info.data_id] = info;
				// Rows with an empty title can be reached only through dict. A repeated id or
				// title keeps the last row.
				if(!string.IsNullOrEmpty(info.name)) {
					mgr.name_dict[info.name] = info;
				}
			}
			return mgr;
		}
		public One Get(string data_id) {
			if(dict.ContainsKey(data_id)) {
				return dict[data_id];
			} else {
				Util.Err(string.Format("■data_id = {0} does not exist in {1}", data_id, fileName));
				return null;
			}
		}
		/// <summary>
		/// Looks up by title, not by id. Returns null and reports through Util.Err when the title
		/// is absent.
		/// </summary>
		public One GetName(string name) {
			if(name_dict.ContainsKey(name)) {
				return name_dict[name];
			} else {
				Util.Err(string.Format("■name = {0} does not exist in {1}", name, fileName));
				return null;
			}
		}
		public class One {
			public One(CsvLeader csv, int line) {
				data_id = csv.GetString(line, "id");
				// The title column feeds name, which is the key of name_dict.
				name = csv.GetString(line, "title");
				is_default = csv.GetBool(line, "is_default");
				is_init = csv.GetBool(line, "is_init");
				comment = csv.GetString(line, "comment");
			}
			public string data_id { get; private set; }
			public string name { get; private set; }
			public bool is_default { get; private set; }
			public bool is_init { get; private set; }
			public string comment { get; private set; }
		}
	}
}
