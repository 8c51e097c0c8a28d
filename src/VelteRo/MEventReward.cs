/*
 * Loads event reward rows keyed by prize_id and splits them per event into two lists sorted by
 * ascending point. Regular rewards have neither a start date nor an end date; early rewards have
 * an end date. A row with a start date but no end date falls in neither list. A repeated prize_id
 * keeps the last row.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	public class MEventReward {
		private MEventReward() {
			dict = new Dictionary<int, One>();
		}
		public Dictionary<int, One> dict { get; private set; }
		public static MEventReward Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.eventRewardCsv));
			MEventReward mgr = new MEventReward();
			for (int i = 0; i < csv.Count(); i++) {
				One info = new One(csv, i);
				mgr.dict[info.prize_id] = info;
			}
			return mgr;
		}
		/// <summary>
		/// Returns null and reports through Util.Err for an unknown prize_id.
		/// </summary>
		public One Get(int prize_id) {
			if(dict.ContainsKey(prize_id)) {
				return dict[prize_id];
			} else {
				Util.Err(string.Format("■prize_id = {0} does not exist in {1}", prize_id, FileName.eventRewardCsv));
				return null;
			}
		}
		public List<One> GetRewardList(int event_id) {
			List<One> list = new List<One>();
			// OrderBy is a stable sort, so rewards with equal point keep dictionary enumeration
			// order.
			var olist = dict.Where(s=>s.Value.event_id == event_id && s.Value.start_date == null && null == s.Value.end_date).OrderBy(s=>s.Value.point);
			foreach(var info in olist) {
				list.Add(info.Value);
			}
			return list;
		}
		public List<One> GetEarlyList(int event_id) {
			List<One> list = new List<One>();
			var olist = dict.Where(s=>s.Value.event_id == event_id && null != s.Value.end_date).OrderBy(s=>s.Value.point);
			foreach(var info in olist) {
				list.Add(info.Value);
			}
			return list;
		}
		/// <summary>
		/// money, dia, card_id and the other reward amounts, as well as the prize_id and event_id
		/// keys, are members inherited from EventRewardOne. This row type adds point and the two
		/// optional dates.
		/// </summary>
		public class One:EventRewardOne {
			public One(CsvLeader csv, int line):base(csv, line) {
				point = csv.GetInt(line, "point");
				money = csv.GetInt(line, "money");
				dia = csv.GetInt(line, "dia");
				card_id = csv.GetInt(line, "card_id");
				interior_id = csv.GetInt(line, "interior_id");
				avatar_id = csv.GetInt(line, "avatar_id");
				recipe_id = csv.GetInt(line, "recipe_id");
				item_id = csv.GetInt(line, "item_id");
				item_num = csv.GetInt(line, "item_num");
				event_story_id = csv.GetInt(line, "event_story_id");
				// Date.DateOrNull turns each date column into a Date or null, and those nulls
				// decide which of the two lists the row lands in.
				start_date = Date.DateOrNull(csv.GetString(line, "start_date"));
				end_date = Date.DateOrNull(csv.GetString(line, "end_date"));
			}
			public int point { get; private set; }
			public Date start_date { get; private set; }
			public Date end_date { get; private set; }
		}
	}
}
