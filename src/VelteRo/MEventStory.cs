/*
 * Loads event story rows keyed by story_id, fetches one story by id and lists one event's stories
 * in ascending story_id order. Each story carries two text columns, name and name2, which Name
 * joins. A repeated story_id keeps the last row.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	public class MEventStory {
		private MEventStory() {
			dict = new Dictionary<int, One>();
		}
		public Dictionary<int, One> dict { get; private set; }
		public static MEventStory Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.eventStoryCsv));
			MEventStory mgr = new MEventStory();
			for (int i = 0; i < csv.Count(); i++) {
				One info = new One(csv, i);
				mgr.dict[info.story_id] = info;
			}
			return mgr;
		}
		/// <summary>
		/// Returns null and reports through Util.Err for an unknown story_id.
		/// </summary>
		public One Get(int story_id) {
			if(dict.ContainsKey(story_id)) {
				return dict[story_id];
			} else {
				Util.Err(string.Format("■story_id = {0} does not exist in {1}", story_id, FileName.eventStoryCsv));
				return null;
			}
		}
		public List<One> GetEventStoryList(int event_id) {
			var olist = dict.Where(s=>s.Value.event_id == event_id).OrderBy(s=>s.Value.story_id);
			List<One> list = new List<One>();
			foreach(var info in olist) {
				list.Add(info.Value);
			}
			return list;
		}
		public class One {
			public One(CsvLeader csv, int line) {
				story_id = csv.GetInt(line, "story_id");
				event_id = csv.GetInt(line, "event_id");
				name = csv.GetString(line, "name");
				name2 = csv.GetString(line, "name2");
			}
			public int story_id { get; private set; }
			public int event_id { get; private set; }
			public string name { get; private set; }
			public string name2 { get; private set; }
			/// <summary>
			/// Plain concatenation: for name "A" and name2 "B" it returns "AB". A null part counts
			/// as empty in string concatenation.
			/// </summary>
			public string Name() {
				return name + name2;
			}
		}
	}
}
