/*
 * Keeps every row of the event food CSV in file order and answers two questions per event: which
 * foods it uses, keyed by food_id, and how many event points one food gives.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	public class MEventFood {
		private MEventFood() {
			list = new List<One>();
		}
		public List<One> list { get; private set; }
		public static MEventFood Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.eventFoodCsv));
			MEventFood mgr = new MEventFood();
			for (int i = 0; i < csv.Count(); i++) {
				mgr.list.Add(new One(csv, i));
			}
			return mgr;
		}
		/// <summary>
		/// Returns an empty map for an unknown event. If a food_id repeats within the event, the
		/// later row replaces the earlier one.
		/// </summary>
		public Dictionary<int, One> GetEventFoodDict(int event_id) {
			var ilist = list.Where(s=>s.event_id == event_id);
			Dictionary<int, One>dict = new Dictionary<int, One>();
			foreach(var info in ilist) {
				dict[info.food_id] = info;
			}
			return dict;
		}
		/// <summary>
		/// On a match, writes the first matching row's event_point into point and returns true.
		/// Otherwise it returns false and leaves point as the caller set it.
		/// </summary>
		public bool GetEventFoodPoint(int event_id, int food_id, ref int point) {
			var ilist = list.Where(s=>s.event_id == event_id && s.food_id == food_id);
			if(0 >= ilist.Count()) {
				return false;
			}
			point = ilist.ElementAt(0).event_point;
			return true;
		}
		public class One {
			public One(CsvLeader csv, int line) {
				event_id = csv.GetInt(line, "event_id");
				food_id = csv.GetInt(line, "food_id");
				event_point = csv.GetInt(line, "event_point");
			}
			public int event_id { get; private set; }
			public int food_id { get; private set; }
			public int event_point { get; private set; }
		}
	}
}
