/*
 * Turns a table of min_sec thresholds and costs into a step function. GetCost returns the cost of
 * the highest threshold not above the given seconds.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelteRo {
	public class MJitan {
		private MJitan() {
		}
		public List<KeyValuePair<int, int>> list { get; private set; }
		public static MJitan Create() {
			CsvLeader csv = CsvLeader.Create(Util.LoadCacheFile(FileName.jitanCsv));
			MJitan mgr = new MJitan();
			Dictionary<int, int> dict = new Dictionary<int, int>();
			for (int i = 0; i < csv.Count(); i++) {
				int sec = csv.GetInt(i, "min_sec");
				int cost = csv.GetInt(i, "cost");
				// Dictionary.Add throws on a repeated min_sec, so each threshold must be unique.
				dict.Add(sec, cost);
			}
			mgr.list = dict.OrderBy(s=>s.Key).ToList();
			return mgr;
		}
		public int GetCost(long sec) {
			int res = 0;
			foreach(var info in list) {
				// The list is ascending, so the loop stops at the first threshold above sec. With
				// thresholds 0, 60 and 300 costing 0, 10 and 50, a sec of 120 gives 10. A sec
				// below every threshold gives 0.
				if(sec < info.Key) {
					break;
				}
				res = info.Value;
			}
			return res;
		}
	}
}
